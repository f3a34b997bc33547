// Platzhalter (stand-in) für ffmpeg.exe: nimmt keine Bildschirmaufnahme auf. Er wird nur gebaut,
// wenn src\Resources\ffmpeg.exe fehlt, damit das Projekt ohne das echte Programm baut und läuft.
using System;
using System.IO;

namespace NorvoLin.Platzhalter
{
    static class Program
    {
        static int Main(string[] args)
        {
            //Wie ffmpeg auf die Taste "q" oder das Ende der Eingabe warten
            int zeichen;
            while ((zeichen = Console.In.Read()) != -1 && zeichen != 'q')
            {
            }

            //Das letzte Argument ist die Zieldatei
            if (args.Length > 0)
            {
                File.WriteAllText(args[args.Length - 1], "ffmpeg-Platzhalter, keine echte Aufnahme. Argumente: " + string.Join(" ", args) + Environment.NewLine);
            }

            return 0;
        }
    }
}
