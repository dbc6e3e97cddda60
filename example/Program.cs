/*
 * Drives the add-in end to end without SolidWorks. It builds a host, opens a part and then an
 * assembly (so the assembly is active), places two components in the assembly and selects the
 * first. After ConnectToSW and one idle pass, it prints each registered command and right-click
 * item with the value its enable method returns, finding each method on the callbacks object by
 * name through reflection. A command named by the first argument runs only if its enable method
 * returns 1. Unloading comes last, and the counts of remaining command groups and tracked
 * documents show what it cleared.
 */
using System;
using System.Linq;
using System.Reflection;
using RotatePart;
using SolidWorks.Interop.sldworks;

/// <summary>
/// Does SolidWorks' part for the add-in with the stand-in host from stubs/: opens an assembly of
/// two components (one selected) and a part, loads the add-in, lists what it registered, runs the
/// command whose callback is named on the command line, and unloads the add-in.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        var sw = new SldWorks();
        var assembly = new AssemblyDoc("Frame.SLDASM");
        sw.OpenDoc(new PartDoc("Bracket.SLDPRT"));
        sw.OpenDoc(assembly);
        var bracket = new Component2(assembly, new[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0.1, 0.0, 0.05, 1, 0, 0, 0.0 });
        new Component2(assembly, new[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0.0, 0.0, 0.0, 1, 0, 0, 0.0 });
        // Selected before ConnectToSW, so the add-in finds this selection already in place rather
        // than hearing of it through a selection notice.
        bracket.Select(false);

        var addin = new SwAddin();
        Console.WriteLine("ConnectToSW: " + addin.ConnectToSW(sw, 1));
        sw.Idle();

        // SolidWorks calls the add-in back on the object it handed in, by method name.
        object callbacks = sw.AddinCallbacks;
        // Each call passes no arguments. An exception thrown inside the callback arrives wrapped
        // in TargetInvocationException, which the catch below unwraps.
        Func<string, object> call = name => callbacks.GetType().GetMethod(name).Invoke(callbacks, null);

        CommandGroup group = ((CommandManager)sw.GetCommandManager(1)).Groups[SwAddin.mainCmdGroupID];
        Console.WriteLine("Command group " + group.UserID + " \"" + group.Title + "\":");
        foreach (CommandItem item in group.Items)
            Console.WriteLine("  " + item.Name + ": " + item.Callback + ", " + item.Enable + " = " + call(item.Enable));
        Console.WriteLine("Right-click items for assemblies:");
        foreach (PopupItem item in sw.Frame().PopupItems)
            Console.WriteLine("  " + item.Name + " (selection type " + item.SelectType + "): " + item.Callback + ", " + item.Enable + " = " + call(item.Enable));

        if (args.Length > 0)
        {
            CommandItem command = group.Items.FirstOrDefault(item => item.Callback == args[0]);
            if (command == null)
                Console.WriteLine("No command has the callback " + args[0]);
            else if ((int)call(command.Enable) != 1)
                Console.WriteLine(command.Name + " is disabled");
            else
            {
                try
                {
                    call(command.Callback);
                    Console.WriteLine(command.Name + " ran");
                }
                catch (TargetInvocationException e)
                {
                    Exception cause = e.InnerException;
                    Console.WriteLine(command.Name + " failed: " + cause.GetType().Name + ": " + cause.Message);
                    if (cause.ToString().Contains("Presentation") || cause.ToString().Contains("System.Windows"))
                        Console.WriteLine("  It needs WPF, which this machine lacks.");
                }
            }
        }

        // Caught so that the counts after unloading still print when DisconnectFromSW throws.
        try
        {
            Console.WriteLine("DisconnectFromSW: " + addin.DisconnectFromSW());
        }
        catch (Exception e)
        {
            Console.WriteLine("DisconnectFromSW refused: " + e.GetType().Name + ": " + e.Message);
        }
        Console.WriteLine("After unloading: " + ((CommandManager)sw.GetCommandManager(1)).Groups.Count +
            " command groups, " + addin.OpenDocs.Count + " documents tracked");
        return 0;
    }
}
