// The example host: opens the module on a data file, then acts on the top screen line by line.
//   pressionar <Comando> [parâmetro]   presses a command of the screen
//   definir <Propriedade[.Sub]> <valor> sets a property (a number, text, true/false or JSON)
//   chamar <Método> [argumentos...]    calls a public method of the screen
//   abrir <Tela>                       opens a registered screen as the host's menus do
//   voltar                             the device's back button
//   sair                               ends the program
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Windows.Input;
using ColheitaFlorestal.Exemplo;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

// Expects exactly one argument, the data file that seeds the backend; otherwise it exits with code
// 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("Uso: dotnet run --project example -- <arquivo de dados>");
    return 1;
}

// Threads without their own culture format invariantly, so values printed through ToString use '.'
// as the decimal separator.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
Hospedeiro hospedeiro = Hospedeiro.Construir(File.ReadAllText(args[0]), new DialogoConsole());
await hospedeiro.Iniciar();
await Esperar();
Mostrar();

while (Console.ReadLine() is { } linha)
{
    // At most three parts: "chamar Calcular 1 2" gives [chamar, Calcular, "1 2"], so a value with
    // spaces, such as JSON, stays whole.
    string[] partes = linha.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (partes.Length == 0)
        continue;
    if (partes[0] == "sair")
        break;
    try
    {
        await Executar(partes);
    }
    catch (Exception erro)
    {
        // Reflection wraps a thrown exception in TargetInvocationException, so the inner message
        // is printed instead of the wrapper's.
        Console.WriteLine($"! {(erro is TargetInvocationException { InnerException: { } interna } ? interna.Message : erro.Message)}");
    }
    await Esperar();
    Mostrar();
}
return 0;

async Task Executar(string[] partes)
{
    object tela = hospedeiro.Navegacao.Topo ?? throw new InvalidOperationException("Nenhuma tela aberta");
    if (partes[0] == "voltar")
    {
        await hospedeiro.Navegacao.PopAsync((IModeloApresentacao)tela);
        return;
    }
    string nome = partes.Length > 1 ? partes[1] : throw new ArgumentException("Falta o nome");
    string? valor = partes.Length > 2 ? partes[2] : null;
    switch (partes[0])
    {
        case "pressionar":
            // The command is the public property with the typed name, and its parameter is the raw
            // text: "pressionar BtnInstalacao 2" passes "2". A SynchronizedCommand is followed
            // through Acompanhar so its early failures reach the catch; any other ICommand is only
            // fired.
            var comando = tela.GetType().GetProperty(nome)?.GetValue(tela) as ICommand ?? throw new ArgumentException($"{nome} não é um comando da tela");
            if (comando is SynchronizedCommand sincronizado)
                await Acompanhar(sincronizado.ExecuteAsync(valor));
            else
                comando.Execute(valor);
            break;
        case "definir":
            // A dotted path reads property values first: "definir A.B 5" reads A, then sets B on
            // that value to 5 converted to B's type. A null step throws ArgumentException.
            string[] caminho = nome.Split('.');
            object alvo = tela;
            foreach (string parte in caminho[..^1])
                alvo = alvo.GetType().GetProperty(parte)?.GetValue(alvo) ?? throw new ArgumentException($"{parte} não existe");
            PropertyInfo propriedade = alvo.GetType().GetProperty(caminho[^1]) ?? throw new ArgumentException($"{caminho[^1]} não existe");
            propriedade.SetValue(alvo, Converter(valor, propriedade.PropertyType));
            break;
        case "chamar":
            MethodInfo metodo = tela.GetType().GetMethod(nome) ?? throw new ArgumentException($"{nome} não é um método da tela");
            // Arguments are matched by position; a missing one becomes null and extra ones are
            // ignored.
            string[] argumentos = valor?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [];
            // GetMethod throws when the name is overloaded. A returned Task is followed like a
            // command press, and other return values are dropped.
            object? retorno = metodo.Invoke(tela, [.. metodo.GetParameters().Select((p, i) => Converter(argumentos.ElementAtOrDefault(i), p.ParameterType))]);
            if (retorno is Task tarefa)
                await Acompanhar(tarefa);
            break;
        case "abrir":
            // Searches the module's assembly by simple name or by a namespace-qualified tail;
            // Single throws when no type or several types match.
            Type tipo = typeof(Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.ColheitaFlorestal.AplicativoColheitaFlorestalStartup).Assembly.GetTypes()
                .Where(t => t.Name == nome || t.FullName!.EndsWith("." + nome)).Single();
            await hospedeiro.Abrir(tipo);
            break;
        default:
            throw new ArgumentException($"Comando desconhecido: {partes[0]}");
    }
}

object? Converter(string? texto, Type tipo)
{
    // Nullable types are unwrapped so "5" fills an int? property; the text null, or no text, gives
    // null.
    Type real = Nullable.GetUnderlyingType(tipo) ?? tipo;
    if (texto is null || texto == "null")
        return null;
    // Enums take a member name or number. Primitives, string and decimal go through invariant
    // ChangeType, so "true" gives a bool and "2.5" a double. Anything else is read as JSON, for
    // example {"X":1} into a class with property X.
    if (real.IsEnum)
        return Enum.Parse(real, texto);
    if (real.IsPrimitive || real == typeof(string) || real == typeof(decimal))
        return Convert.ChangeType(texto, real, CultureInfo.InvariantCulture);
    return JsonSerializer.Deserialize(texto, real);
}

// Lets the screen's own background work (events, other threads) settle before it is shown.
static Task Esperar() => Task.Delay(100);

// A press that opens a screen runs until that screen closes: it is followed only while it fails.
static async Task Acompanhar(Task tarefa)
{
    // Waits up to 200 ms: a task finished by then, faulted included, is awaited so its exception
    // is thrown, and a longer one is left running.
    if (await Task.WhenAny(tarefa, Task.Delay(200)) == tarefa)
        await tarefa;
}

void Mostrar()
{
    object? tela = hospedeiro.Navegacao.Topo;
    Console.WriteLine(tela is null ? "== (nenhuma tela)" : $"== {tela.GetType().Name}");
    if (tela is not null)
        MostrarPropriedades(tela, "   ", 0);
}

static void MostrarPropriedades(object objeto, string recuo, int nivel)
{
    foreach (PropertyInfo propriedade in objeto.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
    {
        object? valor = propriedade.GetValue(objeto);
        // The host's own services the screens hold are not shown.
        if (valor is MessageDialog || valor is not ICommand && valor?.GetType().Namespace is { } espaco && (espaco.StartsWith("Solribex.Framework") || espaco.StartsWith("Solribex.Presentation") || espaco.StartsWith("System.Threading")))
            continue;
        switch (valor)
        {
            case ICommand:
                Console.WriteLine($"{recuo}{propriedade.Name}: (comando)");
                break;
            // Strings are matched before the IEnumerable case, since a string is also a sequence
            // of characters.
            case string or null or ValueType:
                Console.WriteLine($"{recuo}{propriedade.Name}: {Formatar(valor)}");
                break;
            case IEnumerable itens:
                var lista = itens.Cast<object?>().ToList();
                Console.WriteLine($"{recuo}{propriedade.Name}: {lista.Count} item(s)");
                foreach (object? item in lista)
                    Console.WriteLine($"{recuo}  - {Formatar(item)}");
                break;
            default:
                // An object with its own ToString prints as text. Any other prints its type name
                // and, for Solribex.Maquina types, its properties at most two levels below the
                // screen, since nivel starts at 0 and recursion stops at 2.
                bool simples = ProprioTexto(valor);
                Console.WriteLine($"{recuo}{propriedade.Name}: {(simples ? valor : valor.GetType().Name)}");
                if (!simples && nivel < 2 && valor.GetType().Namespace?.StartsWith("Solribex.Maquina") == true)
                    MostrarPropriedades(valor, recuo + "  ", nivel + 1);
                break;
        }
    }
}

// True when the parameterless ToString is declared by something other than object or ValueType, as
// for records, enums and types overriding it.
static bool ProprioTexto(object valor) => valor.GetType().GetMethod("ToString", Type.EmptyTypes)!.DeclaringType is { } tipo && tipo != typeof(object) && tipo != typeof(ValueType);

// Numbers, dates, bools and chars print invariantly, so 2.5f gives "2.5". Objects without their
// own text are serialised as JSON with relaxed escaping, so accented letters appear as they are.
static string Formatar(object? valor) => valor switch
{
    null => "(vazio)",
    string texto => texto,
    IFormattable or bool or char => Convert.ToString(valor, CultureInfo.InvariantCulture) ?? "",
    _ when ProprioTexto(valor) => valor.ToString() ?? "",
    _ => JsonSerializer.Serialize(valor, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })
};

/// <summary>The host's dialog: prints the message and answers Ok.</summary>
internal sealed class DialogoConsole : MessageDialog
{
    /// <summary>
    /// Prints the dialog, then lets the base class record it and answer with the buttons argument,
    /// Ok by default.
    /// </summary>
    public override Task<MessageDialogResult> ShowAsync(string message, string title = "", EventLevel level = EventLevel.Informational, MessageDialogResult buttons = MessageDialogResult.Ok)
    {
        Console.WriteLine($"[{level}] {title}: {message}");
        return base.ShowAsync(message, title, level, buttons);
    }
}
