using Quartz;
using System.Threading.Tasks;
namespace MonitorEmailEml.Services
{
    /// <summary>
    /// Quartz job. The static flag skips a run while the previous one is still busy, and Quartz
    /// starts no second run of this job while one runs, so short intervals don't overlap sends.
    /// </summary>
    [DisallowConcurrentExecution]
    public class JobServices : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            Constantes.LogArquivoLocal("Execute: ", "Entrou no execute", "");
            if (!Constantes.EstaExecutando)
            {
                Constantes.EstaExecutando = true;
                Constantes.LogArquivoLocal("Execute: ", "Processando...", "");
                // If VerificarPendenciasEnvio threw, the flag would stay true and every later run
                // would be skipped. Its own catch-all is what keeps this from happening.
                using (EmailServices _emailServices = new EmailServices())
                {
                    _emailServices.VerificarPendenciasEnvio();
                }
                Constantes.EstaExecutando = false;
                Constantes.LogArquivoLocal("Execute: ", "Finalizando", "");
            }
            else
            {
                Constantes.LogArquivoLocal("Execute: ", "Processando outra tarefa", "");
            }
        }
    }
}
