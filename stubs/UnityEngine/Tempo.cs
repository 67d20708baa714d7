// Stand-in for Unity's clock and coroutines (UnityEngine): not Unity's code. The clock stands
// still until the host's part moves it on; a coroutine runs to its first wait and resumes once the
// clock has passed it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly List<KeyValuePair<float, IEnumerator>> esperando = new List<KeyValuePair<float, IEnumerator>>();

        public static float time { get; private set; }

        /// <summary>
        /// Moves the clock on and resumes every coroutine whose wait is over.
        /// </summary>
        public static void Avancar(float segundos)
        {
            time += segundos;
            List<KeyValuePair<float, IEnumerator>> prontas;
            while ((prontas = esperando.FindAll(e => e.Key <= time)).Count > 0)
            {
                esperando.RemoveAll(e => e.Key <= time);
                for (int i = 0; i < prontas.Count; i++)
                {
                    Continuar(prontas[i].Value);
                }
            }
        }

        internal static void Continuar(IEnumerator rotina)
        {
            if (!rotina.MoveNext())
            {
                return;
            }

            WaitForSeconds espera = rotina.Current as WaitForSeconds;
            esperando.Add(new KeyValuePair<float, IEnumerator>(time + (espera != null ? espera.segundos : 0f), rotina));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float segundos;

        public WaitForSeconds(float seconds)
        {
            segundos = seconds;
        }
    }
}
