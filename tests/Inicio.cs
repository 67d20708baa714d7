using System;
using System.IO;
using RotaDoBau.Exemplo;
using UnityEngine;
using Xunit;

// The plug-in and its patches are static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RotaDoBau.Testes
{
    public static class Inicio
    {
        /// <summary>
        /// A start in a folder of its own, from the config file given, or none. The plug-in binds
        /// its settings from that file as on any start.
        /// </summary>
        public static Mundo Comecar(string config = null)
        {
            string pasta = Path.Combine(Path.GetTempPath(), "rotadobau-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(pasta, "BepInEx", "config"));
            Directory.SetCurrentDirectory(pasta);
            if (config != null)
            {
                File.WriteAllText(Arquivo(), config);
            }

            // Lets the lids that an earlier test left open close before this one looks.
            Time.Avancar(1f);
            return new Mundo();
        }

        public static string Arquivo()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "renrivo.RotaDoBau.cfg");
        }

        // Runs the actions and returns what the HUD and the host printed.
        public static string Rodar(this Mundo mundo, params string[] linhas)
        {
            TextWriter antes = Console.Out;
            StringWriter saida = new StringWriter();
            Console.SetOut(saida);
            try
            {
                foreach (string linha in linhas)
                {
                    mundo.Executar(linha);
                }
            }
            finally
            {
                Console.SetOut(antes);
            }

            return saida.ToString();
        }

        // The last line of the output that starts with the prefix, e.g. "Mochila" or "Bau 2".
        public static string Linha(string saida, string prefixo)
        {
            string achada = null;
            foreach (string linha in saida.Split('\n'))
            {
                if (linha.StartsWith(prefixo))
                {
                    achada = linha.TrimEnd();
                }
            }

            return achada;
        }
    }
}
