/*
 * Checks the plug-in's rules through whole scripted sessions. Each test starts a world from config
 * text, runs command lines with keys such as "shift" or "ctrl", and asserts on the printed output
 * or the saved config file.
 */
using System.IO;
using RotaDoBau.Exemplo;
using Xunit;

namespace RotaDoBau.Testes
{
    // The rules the jobs rest on: the order of target chests, the click's branches, groups, undo
    // and full inventories.
    public class Regras
    {
        [Fact]
        public void Escolher_MesmoItemGrupoAfixoTipoEQualquerNessaOrdem()
        {
            Mundo mundo = Inicio.Comecar("[Geral]\nMesmoTipo = true\n");
            // Chest 5 at 1 m is the nearest and is empty. Yet Stone goes to chest 2 with Stone,
            // Obsidian beside Flint, and TrophyBoar beside TrophyDeer. Fish joins Bread only
            // because MesmoTipo is on. Only Resin, matching nothing, falls to the empty chest.
            string saida = mundo.Rodar("item Stone 5", "item Obsidian 5", "item TrophyBoar 5 20 Trophy", "item Bread 5 50 Consumable",
                "item Fish 5 50 Consumable", "item Resin 5 50 Misc",
                "bau piece_chest 2 Flint:1", "bau piece_chest 4 Stone:1", "bau piece_chest 6 TrophyDeer:1", "bau piece_chest 8 Bread:1",
                "bau piece_chest 1", "botao Guardar", "ver");
            Assert.EndsWith("Flint x1, Obsidian x5", Inicio.Linha(saida, "Bau 1"));
            Assert.EndsWith("Stone x6", Inicio.Linha(saida, "Bau 2"));
            Assert.EndsWith("TrophyDeer x1, TrophyBoar x5", Inicio.Linha(saida, "Bau 3"));
            Assert.EndsWith("Bread x6, Fish x5", Inicio.Linha(saida, "Bau 4"));
            Assert.EndsWith("Resin x5", Inicio.Linha(saida, "Bau 5"));
        }

        [Fact]
        public void ShiftClique_FicaNoAbertoQueTinhaCheioVaiParaOutroNaoEmpilhavelEDoJogo()
        {
            Mundo mundo = Inicio.Comecar();
            // Chest 1 is a single slot already holding 50 Flint. Chest 3 is opened before the
            // clicks.
            mundo.Rodar("item Wood 4", "item Sword 1 1 OneHandedWeapon", "item Resin 3",
                "bau piece_chest 1 1x1 Flint:50", "bau piece_chest 5 Sword:1", "bau piece_chest 3 Wood:1", "abrir 3");
            // Both go quietly into the open chest 3, the unstackable Sword too, though chest 2
            // holds a Sword.
            Assert.Equal("", mundo.Rodar("clicar Wood shift", "clicar Sword shift"));
            // Resin finds the open chest 1 full and goes to another chest: chest 3 at 3 m, not
            // chest 2 at 5 m.
            Assert.Equal("Som: sfx_chest_open\nBau cheio, foi para outro\n", mundo.Rodar("abrir 1", "clicar Resin shift"));
            string saida = mundo.Rodar("ver");
            Assert.EndsWith("Sword x1", Inicio.Linha(saida, "Bau 2"));
            Assert.EndsWith("Wood x5, Sword x1, Resin x3", Inicio.Linha(saida, "Bau 3"));
        }

        [Fact]
        public void Grupo_JuntaOsGruposQueDividemUmItemNoMaior()
        {
            Mundo mundo = Inicio.Comecar();
            // Stone and Copper sit in different groups. Pressing Grupo merges them into barras,
            // whose list then also holds stone, flint and obsidian, and the pedra group is gone.
            string saida = mundo.Rodar("bau piece_chest 5 Stone:1 Copper:1", "abrir 1", "botao Grupo");
            Assert.EndsWith("Grupo barras\n", saida);
            string texto = File.ReadAllText(Inicio.Arquivo());
            Assert.Contains(";barras=copper,tin,bronze,iron,silver,blackmetal,flametal,stone,flint,obsidian;", texto);
            Assert.DoesNotContain("pedra=", texto);

            // After a merge, a new group takes no name that is still in use.
            mundo = Inicio.Comecar("[Grupos]\nLista = grupo1=coal;grupo2=resin;grupo3=wood\n");
            saida = mundo.Rodar("bau piece_chest 5 Coal:1 Resin:1", "bau piece_chest 3 Flint:1", "abrir 1", "botao Grupo", "abrir 2", "botao Grupo");
            Assert.EndsWith("Grupo grupo1\nGrupo grupo4\n", saida);
        }

        [Fact]
        public void Voltar_SemDiferencaRefazOsEnviosGravados()
        {
            Mundo mundo = Inicio.Comecar();
            // The second "item Wood 30" comes after Guardar. Undo still brings back the 30 that
            // were sent, so 60 Wood end as stacks of 50 and 10, and chest 1 is back to its 1.
            string saida = mundo.Rodar("item Wood 30", "bau piece_chest_wood 5 wood:1", "bau piece_chest 2", "abrir 2",
                "botao Guardar", "item Wood 30", "botao Voltar", "ver");
            Assert.Contains("Itens voltaram\n", saida);
            Assert.Equal("Mochila: Wood x50, Wood x10", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("Wood x1", Inicio.Linha(saida, "Bau 1"));
        }

        [Fact]
        public void Cheio_BauNaoRecebeEMochilaCheiaNaoPerdeItens()
        {
            Mundo mundo = Inicio.Comecar();
            // Ctrl+right on Wood with a full 1x1 chest open prints only "Bau cheio" after the
            // chest's line.
            Assert.EndsWith(" m\nBau cheio\n", mundo.Rodar("item Wood 10", "bau piece_chest 2 1x1 Flint:50", "abrir 1", "direito Wood ctrl"));
            // After Guardar sends Wood to chest 2, 1600 Stone fill the backpack. Undo then reports
            // nothing to bring back, and the Wood x11 stays in chest 2.
            mundo.Rodar("bau piece_chest_wood 4 Wood:1", "abrir 2", "botao Guardar", "item Stone 1600");
            Assert.Equal("Nada para voltar\n", mundo.Rodar("botao Voltar"));
            string saida = mundo.Rodar("ver");
            Assert.StartsWith("Mochila: Stone x50", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("Wood x11", Inicio.Linha(saida, "Bau 2"));
        }
    }
}
