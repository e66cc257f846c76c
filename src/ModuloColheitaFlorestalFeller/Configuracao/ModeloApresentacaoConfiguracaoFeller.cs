/*
 * Backs a feller configuration screen that shows the GPS-to-sensor offsets and saves PWM settings
 * to the stored controller record. The X and Y offsets are copied from the controller's
 * work-session displacement when the run starts and again whenever the shared application model
 * raises a change for Controlador. Saving needs an identity and a controller. It then loads the
 * device record over the bus, overwrites its four PWM values with the editable ones and writes it
 * back. A failed read shows an error and stops; a failed write shows an error, finishes the screen
 * and ends the process.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalFeller.Configuracao
{
    /// <summary>
    /// Runs with Void as both input and output: OnRunStarting receives a Void, and the failed-save
    /// path ends the run with Finish(Void.Value).
    /// </summary>
    public class ModeloApresentacaoConfiguracaoFeller : PresentationModelBase<Void, Void>
    {
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        private readonly NavigationController navigationController;
        /// <summary>
        /// Not readonly because it is assigned through its property, which raises the change
        /// notification; the constructor's event subscription then goes through this field.
        /// </summary>
        private ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual;

        private ICommand comandoSalvar;
        public ICommand ComandoSalvar
        {
            get => comandoSalvar;

            set
            {
                // Equals skips both the assignment and the notification when the same command is
                // set again, so bound views hear only of real changes; the other properties use
                // the same guard.
                if (Equals(comandoSalvar, value))
                    return;

                comandoSalvar = value;

                OnPropertyChanged();
            }
        }

        private ICommand comandoVoltar;
        public ICommand ComandoVoltar
        {
            get => comandoVoltar;

            set
            {
                if (Equals(comandoVoltar, value))
                    return;

                comandoVoltar = value;

                OnPropertyChanged();
            }
        }

        public Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal.ModeloAplicacaoControladorColheitaFlorestalFellerManual ModeloAplicacaoControladorColheitaFlorestalFellerManual
        {
            get => modeloAplicacaoControladorColheitaFlorestalFellerManual;

            set
            {
                if (Equals(modeloAplicacaoControladorColheitaFlorestalFellerManual, value))
                    return;

                modeloAplicacaoControladorColheitaFlorestalFellerManual = value;

                OnPropertyChanged();
            }
        }

        private Mathematics.Model.Dimensions.Length.Metre metreGpsAteOSensorX;
        public Mathematics.Model.Dimensions.Length.Metre MetreGpsAteOSensorX
        {
            get => metreGpsAteOSensorX;

            set
            {
                // Compares with the == operator of Metre, so an equal offset coming from a new
                // controller raises no notification.
                if (metreGpsAteOSensorX == value)
                    return;

                metreGpsAteOSensorX = value;

                OnPropertyChanged();
            }
        }

        private Mathematics.Model.Dimensions.Length.Metre metreGpsAteOSensorY;
        public Mathematics.Model.Dimensions.Length.Metre MetreGpsAteOSensorY
        {
            get => metreGpsAteOSensorY;

            set
            {
                if (metreGpsAteOSensorY == value)
                    return;

                metreGpsAteOSensorY = value;

                OnPropertyChanged();
            }
        }

        public ModeloApresentacaoConfiguracaoFeller(Bus bus,
            MessageDialog messageDialog,
            NavigationController navigationController,
            ModeloAplicacaoControladorColheitaFlorestalFellerManual modeloAplicacaoControladorColheitaFlorestalFellerManual)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.navigationController = navigationController;
            // Goes through the property setter, so PropertyChanged is raised during construction;
            // the field then holds the instance that the subscription below attaches to.
            this.ModeloAplicacaoControladorColheitaFlorestalFellerManual = modeloAplicacaoControladorColheitaFlorestalFellerManual;

            // The GPS-to-sensor offsets are refreshed when the application model raises a change
            // for Controlador, and from the controller already loaded when the screen opens.
            this.modeloAplicacaoControladorColheitaFlorestalFellerManual.PropertyChanged += OnModeloApresentacaoControladorPropertyChanged;

            // Both commands use the same SynchronizedCommand settings, KeepLastInvoke with true;
            // the save handler is async void, so the command regains control at its first await.
            this.ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.KeepLastInvoke, true);

            this.ComandoVoltar = new SynchronizedCommand(FuncaoVoltar, SynchronizationBehavior.KeepLastInvoke, true);
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            // Calls the handler directly with arguments naming Controlador, so a controller loaded
            // before this screen opened fills the offsets without waiting for a change event; the
            // sender is ignored.
            OnModeloApresentacaoControladorPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador)));
            return Task.CompletedTask;
        }

        private void OnModeloApresentacaoControladorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the text Controlador, so changes to any other property of the
            // application model end here.
            if (e.PropertyName != nameof(Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal.ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador))
                return;

            // With no controller, the previous offsets stay as they are rather than being cleared.
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null)
                return;

            // Each setter announces only its own change: if X moves from 0.5 m to 0.7 m and Y
            // stays the same, only MetreGpsAteOSensorX is announced.
            this.MetreGpsAteOSensorX = this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;

            this.MetreGpsAteOSensorY = this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }

        private async void FuncaoSalvar()
        {
            // Returns silently, with no dialog, when either the identity or the controller is
            // missing.
            if (ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade == null ||
                ModeloAplicacaoControladorColheitaFlorestalFellerManual.Controlador == null)
                return;

            // The device identity is passed as both of the first two identifiers, and the
            // controller type is cast from its number into the record's own type enum.
            var resultado =
                await RepositorioDispositivoControlandoColheitaFlorestal.Obter(bus,
                    ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade.IdentidadeDispositivo,
                    (IdentidadeTipoControladorColheitaFlorestal)ModeloAplicacaoControladorColheitaFlorestalFellerManual.IdentidadeTipoControlador
                        .Valor).NoSync();

            // If the record can't be loaded, the warning is shown and nothing is written.
            if (!resultado.TryGetValue(out var dispositivoControlando,
                    out var aviso))
            {
                await messageDialog.ShowAsync(aviso.ToString(), "Erro Lendo Controlador", EventLevel.Error).WithSync();
                return;
            }

            // Only the four PWM values are taken from ParametrosEditavel; the rest of the loaded
            // record is passed back as it was read.
            dispositivoControlando.Parametros.ValorPwmDireita =
                this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.ParametrosEditavel.ValorPwmDireita;

            dispositivoControlando.Parametros.ValorPwmEsquerda =
                this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.ParametrosEditavel.ValorPwmEsquerda;

            dispositivoControlando.Parametros.ValorPwmCima =
                this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.ParametrosEditavel.ValorPwmCima;

            dispositivoControlando.Parametros.ValorPwmBaixo =
                this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.ParametrosEditavel.ValorPwmBaixo;

            // Alterar is keyed by the device identity alone and returns an
            // AvisosDispositivoControlando value instead of a result object.
            var avisoAlterado = await RepositorioDispositivoControlandoColheitaFlorestal.Alterar(bus,
                this.ModeloAplicacaoControladorColheitaFlorestalFellerManual.Identidade.IdentidadeDispositivo,
                dispositivoControlando).NoSync();

            // Any result other than Sucesso is treated as fatal: the warning text is shown, the
            // screen finishes, then the process exits with code 1.
            if (avisoAlterado != AvisosDispositivoControlando.Sucesso)
            {
                await messageDialog.ShowAsync(avisoAlterado.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao",
                    EventLevel.Error).WithSync();
                
                // Each step is awaited in turn, so the dialog call completes before Finish starts,
                // and Finish completes before the process exits.
                await Finish(Void.Value).WithSync();
                
                // Ends the whole process with exit code 1; nothing after this line runs.
                Environment.Exit(1);
            }
        }

        private void FuncaoVoltar()
        {
            navigationController.PopAsync(this);
        }
    }
}
