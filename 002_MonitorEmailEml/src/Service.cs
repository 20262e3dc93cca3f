/*
 * Hosts the email check as a Windows service on a Quartz timer. OnStart calls Iniciar, which reads
 * IntervaloExecucao from appSettings, defaulting to 10 seconds. It builds a JobServices job whose
 * trigger starts now and repeats forever at that interval, then starts a standard scheduler.
 * OnStop shuts the scheduler down only if one was created. IniciarDebug runs a single pass
 * synchronously, without Quartz. The constructor clears the shared EstaExecutando flag so the
 * first job run is not skipped.
 */
using MonitorEmailEml.Services;
using Quartz;
using Quartz.Impl;
using System;
using System.ComponentModel;
using System.ServiceProcess;
namespace MonitorEmailEml
{
    public class Service : ServiceBase
    {
        IScheduler scheduler;
        private IContainer components;
        public Service()
        {
            InitializeComponent();
            Constantes.EstaExecutando = false;
        }
        protected override void OnStart(string[] args)
        {
            Iniciar();
        }

        protected override void OnStop()
        {
            scheduler?.Shutdown();
            base.OnStop();
        }

        /// <summary>
        /// async void: OnStart returns at the first await, before the job is scheduled. For
        /// example, IntervaloExecucao "30" gives a run every 30 seconds.
        /// </summary>
        public async void Iniciar()
        {
            int tempo = 10;
            string valorLido = Constantes.RecuperarParametroAppConfig("IntervaloExecucao");
            if (valorLido != null && valorLido.Length > 0)
            {
                tempo = int.Parse(valorLido);
            }
            var job = JobBuilder.Create<JobServices>().WithIdentity("jobVerificarEmails", "grupoVerificarEmails").Build();
            var trigger = TriggerBuilder.Create().WithIdentity("triggerVerificarEmails", "grupoVerificarEmails").StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(tempo).RepeatForever()).Build();
            scheduler = await new StdSchedulerFactory().GetScheduler();
            await scheduler.StartDelayed(new TimeSpan(10));
            await scheduler.ScheduleJob(job, trigger);
        }

        public void IniciarDebug()
        {
            using (EmailServices _emailServices = new EmailServices())
            {
                _emailServices.VerificarPendenciasEnvio();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "MonitorEmail";
        }
    }
}
