/*
 * Edits and saves four PWM values of a controlling device, and shows the X and Y offset from the
 * GPS to the sensor of the loaded controller. The constructor subscribes to the controller model's
 * PropertyChanged event. Whenever Controlador changes to a non-null value, and once when the run
 * starts, that offset is copied into MetreGpsAteOSensorX and MetreGpsAteOSensorY. Saving reads the
 * device over the bus, overwrites its four PWM values from ParametrosEditavel and writes it back.
 * If the write returns warnings, they are shown and then the screen and the process end. Going
 * back pops this screen from the navigation controller.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloColheitaFlorestal.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.ColheitaFlorestal;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.ModuloColheitaFlorestalSkidder.Configuracao;

/// <summary>
/// The base is closed over Void for both type arguments, so the run takes no real input and
/// produces no result.
/// </summary>
public class ModeloApresentacaoConfiguracaoSkidder : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private readonly NavigationController navigationController;

    private ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidder;
    private ICommand comandoSalvar;
    private ICommand comandoVoltar;
    private Metre metreGpsAteOSensorX;
    private Metre metreGpsAteOSensorY;


    public ModeloApresentacaoConfiguracaoSkidder(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual modeloAplicacaoControladorColheitaFlorestalSkidderManual
    )
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.navigationController = navigationController;
        // The model is assigned through the property before the handler is attached, because the
        // handler reads the model back through that same property.
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual = modeloAplicacaoControladorColheitaFlorestalSkidderManual;
        ModeloAplicacaoControladorColheitaFlorestalSkidderManual.PropertyChanged +=
            OnModeloApresentacaoControladorPropertyChanged;

        // Both commands wrap private methods. Because FuncaoSalvar is async void, executing the
        // command returns at its first await rather than when the save completes.
        ComandoSalvar = new SynchronizedCommand(
            FuncaoSalvar,
            SynchronizationBehavior.Execute
        );

        ComandoVoltar = new SynchronizedCommand(
            FuncaoVoltar,
            SynchronizationBehavior.Execute
        );
    }

    public ModeloAplicacaoControladorColheitaFlorestalSkidderManual ModeloAplicacaoControladorColheitaFlorestalSkidderManual
    {
        get => modeloAplicacaoControladorColheitaFlorestalSkidder;
        set
        {
            // The static object.Equals is true when both sides are null or equal, so setting the
            // current model again raises no notification.
            if (Equals(modeloAplicacaoControladorColheitaFlorestalSkidder, value))
            {
                return;
            }

            modeloAplicacaoControladorColheitaFlorestalSkidder = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual));
        }
    }

    public ICommand ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value))
            {
                return;
            }

            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ICommand ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            if (Equals(comandoVoltar, value))
            {
                return;
            }

            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    public Metre MetreGpsAteOSensorX
    {
        get => metreGpsAteOSensorX;
        set
        {
            // Metre values are compared with ==, so an equal offset raises no change notification.
            if (metreGpsAteOSensorX == value)
            {
                return;
            }

            metreGpsAteOSensorX = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }

    public Metre MetreGpsAteOSensorY
    {
        get => metreGpsAteOSensorY;
        set
        {
            if (metreGpsAteOSensorY == value)
            {
                return;
            }

            metreGpsAteOSensorY = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }

    /// <summary>
    /// Nothing is released when the run finishes, so the task completes at once.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        // A controller loaded before the screen opened is shown at once.
        OnModeloApresentacaoControladorPropertyChanged(this, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador)));
        return Task.CompletedTask;
    }

    private void OnModeloApresentacaoControladorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // All other property changes of the controller model are ignored.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador))
        {
            return;
        }

        // A null controller leaves the offsets from the last loaded controller on screen.
        if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador is null)
        {
            return;
        }

        // For example, a Deslocamento.X of 1.5 m sets MetreGpsAteOSensorX to 1.5 m and raises one
        // notification, while a repeat of 1.5 m raises none.
        MetreGpsAteOSensorX = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }

    private async void FuncaoSalvar()
    {
        // Without both an identity and a loaded controller, the save does nothing and shows no
        // dialog.
        if (ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade == null ||
            ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Controlador is null
           )
        {
            return;
        }

        // IdentidadeDispositivo is passed as both the second and the third argument. The
        // controller type comes from an explicit cast of IdentidadeTipoControlador.Valor, which
        // throws if the value is not of that type.
        var resultado = await RepositorioDispositivoControlandoColheitaFlorestal.Obter
                        (
                            bus,
                            ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade.IdentidadeDispositivo,
                            ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade.IdentidadeDispositivo,
                            (IdentidadeTipoControladorColheitaFlorestal)ModeloAplicacaoControladorColheitaFlorestalSkidderManual.IdentidadeTipoControlador.Valor,
                            cancellationToken: default
                        )
                        .NoSync();
        // When the device cannot be read, the save stops and the read's warnings are shown.
        if (resultado.TryGetValue(
                out DispositivoControlando<ParametroTipoAplicacaoColheitaFlorestal> dispositivoControlando
                , out var avisos
            ))
        {
            // Only these four PWM values are replaced, and every other parameter keeps the value
            // that was read.
            dispositivoControlando.Parametros.ValorPwmDireita =
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.ParametrosEditavel.ValorPwmDireita;
            dispositivoControlando.Parametros.ValorPwmEsquerda =
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.ParametrosEditavel.ValorPwmEsquerda;
            dispositivoControlando.Parametros.ValorPwmCima =
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.ParametrosEditavel.ValorPwmCima;
            dispositivoControlando.Parametros.ValorPwmBaixo =
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.ParametrosEditavel.ValorPwmBaixo;

            // avisos is reused to hold the warnings from the write, replacing those from the read.
            avisos = await RepositorioDispositivoControlandoColheitaFlorestal.Alterar(
                bus,
                ModeloAplicacaoControladorColheitaFlorestalSkidderManual.Identidade.IdentidadeDispositivo,
                dispositivoControlando
            ).NoSync();

            // A result equal to its default means the write raised no warnings, so the save ends
            // silently.
            if (avisos == default)
            {
                return;
            }

            await messageDialog.ShowAsync
            (
                avisos.ToString(),
                "Erro Trocando Deslocamento Fechando Aplicacao",
                EventLevel.Warning
            ).WithSync();

            // The screen is finished before the process exits with code 1, after the operator has
            // acknowledged the warning.
            await Finish(Void.Value).WithSync();
            Environment.Exit(1);
        }
        else
        {
            // A failed read is shown at Error level and the screen stays open, unlike a failed
            // write.
            await messageDialog.ShowAsync(avisos.ToString(), "Erro Lendo Controlador", EventLevel.Error).WithSync();
        }
    }

    private void FuncaoVoltar()
    {
        // PopAsync is not awaited, so this method returns before the navigation completes.
        navigationController.PopAsync(this);
    }
}
