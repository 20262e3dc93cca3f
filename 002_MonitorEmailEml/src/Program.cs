/*
 * Entry point that hands one Service instance to ServiceBase.Run for the Windows service control
 * manager. Any exception escaping startup goes to the local log instead of propagating.
 */
using System;
using System.ServiceProcess;

namespace MonitorEmailEml
{
    static class Program
    {
        static void Main()
        {
            try
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new Service()
                };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                Constantes.LogArquivoLocal("Erro ao executar processo: ", ex.Message + " " + ex.StackTrace, "");
            }
        }
    }
}
