using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.CADMonomer;

namespace RevitHost
{
    /// <summary>
    /// Does Revit's part for the add-in's command, on the Revit stand-in: opens a document, links
    /// each drawing named on the command line, lets the user's pick land on the last one, runs
    /// CmdTestCAD, and prints its dialogs and then its result.
    /// --imported: the last drawing is imported rather than linked.
    /// --other: the pick lands on a wall, not on a drawing.
    /// With no drawing, no document is open.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string[] drawings = args.Where(a => !a.StartsWith("--")).ToArray();
            UIDocument uiDocument = null;
            if (drawings.Length > 0)
            {
                Document document = new Document();
                Element picked = null;
                for (int i = 0; i < drawings.Length; i++)
                {
                    CADLinkType linkType = new CADLinkType(document, Path.GetFullPath(drawings[i]), 2);
                    picked = new ImportInstance(document, linkType, !(args.Contains("--imported") && i == drawings.Length - 1));
                }
                if (args.Contains("--other"))
                    picked = new Wall(document);
                uiDocument = new UIDocument(document);
                uiDocument.Selection.UserPick = new Reference(picked);
            }

            string message = "";
            Result result;
            try
            {
                result = new CmdTestCAD().Execute(new ExternalCommandData { Application = new UIApplication(uiDocument) }, ref message, new ElementSet());
            }
            catch (Exception e)
            {
                // Revit reports a command that throws, and counts it as failed.
                Console.WriteLine("Error: " + e.Message);
                result = Result.Failed;
            }
            Console.WriteLine(result);
        }
    }
}
