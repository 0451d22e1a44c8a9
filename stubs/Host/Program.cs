// Stand-in for the CAD host (see README.md): opens the design named by the argument, then runs
// key-ins from standard input, one a line, while the Windows Forms message loop runs.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Bentley.MstnPlatformNET
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Session.Instance.OpenDesign(args[0]);
            var ui = new WindowsFormsSynchronizationContext();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
                {
                    string keyin = line;
                    ui.Send(_ =>
                    {
                        try
                        {
                            Session.Instance.Keyin(keyin);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine((e.InnerException ?? e).Message);
                        }
                    }, null);
                }
                ui.Post(_ => Application.Exit(), null);
            });
            reader.IsBackground = true;
            reader.Start();
            Application.Run();
        }
    }
}
