// The start: loads the plug-in as BepInEx does and reads the player's actions, a line each.
using System;

namespace RotaDoBau.Exemplo
{
    public static class Program
    {
        public static void Main()
        {
            Mundo mundo = new Mundo();
            string linha;
            while ((linha = Console.ReadLine()) != null)
            {
                // Fed from a file, each action is echoed so the output reads in order.
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + linha);
                }
                mundo.Executar(linha);
            }
        }
    }
}
