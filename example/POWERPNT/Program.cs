// The host's part, played in place of PowerPoint: makes the stand-in Application, loads the add-in into
// it and starts it, opens the .pptx files named on the command line, then does what a presenter does,
// one typed line at a time: show, next, prev, select N, end, close, quit.
using System;
using Microsoft.Office.Interop.PowerPoint;
using TaldeVia;

static class Program
{
    static void Main(string[] args)
    {
        var application = new Application();
        var addIn = new ThisAddIn(application);
        addIn.OnStartup();
        foreach (var fileName in args)
        {
            application.Presentations.Open(fileName);
        }

        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var presentation = application.ActivePresentation;
            try
            {
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "show": presentation.SlideShowSettings.Run(); break;
                    case "next": presentation.SlideShowWindow.View.Next(); break;
                    case "prev": presentation.SlideShowWindow.View.Previous(); break;
                    case "select": presentation.Slides[int.Parse(words[1])].Select(); break;
                    case "end": presentation.SlideShowWindow.View.Exit(); break;
                    case "close": presentation.Close(); break;
                    default: Console.WriteLine("commands: show, next, prev, select N, end, close, quit"); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        addIn.OnShutdown();
    }
}
