using System;
using System.IO;

namespace DataWriter
{
    /// <summary>
    /// Writes the raw files that the game opens with TitleContainer.OpenStream into
    /// 014_Rasternauts/Data (Animations/*.anim, Backgrounds/*.bkg, Levels/**.lvl), then reads them
    /// back (see Verify). Run from the repository root:
    ///     dotnet run --project 014_Rasternauts/tools/DataWriter
    /// An argument names another 014_Rasternauts folder; "verify" only reads the files back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            bool verifyOnly = args.Length > 0 && args[0] == "verify";
            string root = args.Length > (verifyOnly ? 1 : 0) ? args[args.Length - 1]
                : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            string data = Path.Combine(root, "Data");

            if (!verifyOnly)
            {
                Animations.WriteAll(Path.Combine(data, "Animations"));
                Levels.WriteAll(data);
                Console.WriteLine("Written to " + data + "; the .anim files assume these sheets (Graphics/...):");
                foreach (string size in Animations.SheetSizes)
                    Console.WriteLine("  " + size);
            }
            Verify.All(root);
            return 0;
        }
    }
}
