using RotaDoBau.Exemplo;
using Xunit;

namespace RotaDoBau.Testes
{
    public class Trabalhos
    {
        [Fact]
        public void FixarDuasVezes()
        {
            Inicio.Comecar();
            Mundo mundo = Inicio.Comecar();
            string saida = mundo.Rodar("item Wood 10", "clicar Wood alt", "ver");
            Assert.Contains("Wood x10 fixo borda", saida);
        }
    }
}
