/*
 * Exercises each feature of the plug-in end to end. A test starts a world from config text, runs
 * command lines with held keys such as "shift", "alt" or "l", and checks the printed lines, the
 * saved config file, the patched methods or the objects on the screen.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RotaDoBau.Exemplo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RotaDoBau.Testes
{
    // One test a job of the plan, each from a start of the plug-in through the host's part.
    public class Trabalhos
    {
        [Fact]
        public void Carregar_EscreveOsDezAjustesEUsaOValorEditadoNoProximoInicio()
        {
            Inicio.Comecar();
            string texto = File.ReadAllText(Inicio.Arquivo());
            // The ten keys with their default values must appear in the written file.
            foreach (string ajuste in new[] { "Ligado = true", "Distancia = 15", "SoEmpilhavel = true", "Aviso = true", "Agrupar = true",
                "MesmoTipo = false", "Lista = valiosos=coins", "Prefixos = trophy,arrow,mead", "Sufixos = seeds,pelt,hide,cone", "Pular =" })
            {
                Assert.Contains(ajuste, texto);
            }
            // Exactly these four methods are patched, compared in name order.
            Assert.Equal(new[] { "OnRightClickItem", "OnSelectedItem", "UpdateContainer", "UpdateGui" },
                Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));

            // With Distancia cut to 6, the only chest, at 10 m, is out of reach, so Guardar leaves
            // the Wood in the backpack.
            Mundo mundo = Inicio.Comecar(texto.Replace("Distancia = 15", "Distancia = 6"));
            string saida = mundo.Rodar("item Wood 10", "bau piece_chest_wood 10 wood:1", "botao Guardar", "ver");
            Assert.Equal("Mochila: Wood x10", Inicio.Linha(saida, "Mochila"));
        }

        [Fact]
        public void Botoes_QuatroClonesCadaUmSoComSuaAcao()
        {
            Mundo mundo = Inicio.Comecar();
            // Before any chest is opened, the three plug-in buttons already stand beside Empilhar
            // tudo.
            Assert.Equal("Botoes: Empilhar tudo, Guardar, Grupo, Voltar", Inicio.Linha(mundo.Rodar("ver"), "Botoes"));
            string saida = mundo.Rodar("bau piece_chest 5", "abrir 1", "ver", "ver");
            // Mover Tudo is listed only after a chest has been opened and the screen refreshed.
            Assert.Equal("Botoes: Empilhar tudo, Guardar, Grupo, Voltar, Mover Tudo", Inicio.Linha(saida, "Botoes"));
            saida = mundo.Rodar("botao Grupo", "botao Voltar", "botao Mover Tudo", "botao Guardar");
            // Each press prints only its own message, and none prints "Empilhar tudo", so no
            // button still runs the stack-all listener. Guardar prints nothing with an empty
            // backpack.
            Assert.Equal("Bau vazio\nNada para voltar\nNada para mover\n", saida);
        }

        [Fact]
        public void Fixar_AltMarcaSemOCliqueDoJogoENadaMoveOItemFixo()
        {
            Mundo mundo = Inicio.Comecar();
            // Alt with Shift pins the Wood without the game's move. After that, neither a Shift
            // click, Guardar nor Mover Tudo moves it.
            string saida = mundo.Rodar("item Wood 10", "bau piece_chest_wood 5 wood:1", "abrir 1",
                "clicar Wood alt shift", "clicar Wood shift", "botao Guardar", "botao Mover Tudo", "ver");
            Assert.Equal("Mochila: Wood x10 fixo borda", Inicio.Linha(saida, "Mochila"));
            // Alt again unpins it, and the next Shift click moves all of it into the open chest.
            Assert.Equal("Mochila: vazio", Inicio.Linha(mundo.Rodar("clicar Wood alt", "clicar Wood shift", "ver"), "Mochila"));
        }

        [Fact]
        public void Borda_QuatroFaixasNoSlotFixoEscondidasAoDesmarcar()
        {
            Mundo mundo = Inicio.Comecar();
            mundo.Rodar("item Wood 10", "clicar Wood alt");
            // The frame lives under the button of slot (0,0), where the single Wood stack sits.
            Transform borda = mundo.Tela.m_playerGrid.GetElement(0, 0).m_button.transform.Find("RotaFixo");
            Assert.True(borda.gameObject.activeSelf);
            Image[] faixas = borda.GetComponentsInChildren<Image>(true);
            Assert.Equal(4, faixas.Length);
            // Four strips, none of which catches clicks.
            Assert.All(faixas, faixa => Assert.False(faixa.raycastTarget));
            mundo.Rodar("clicar Wood alt");
            // Unpinning hides the same frame object rather than removing it.
            Assert.False(borda.gameObject.activeSelf);
        }

        [Fact]
        public void ShiftClique_VaiDoBauAbertoParaOBauMaisPertoQueTemOItem()
        {
            Mundo mundo = Inicio.Comecar();
            // Chest 3, opened, is the nearest at 1 m but is empty. Chest 2 at 3 m holds wood and
            // is nearer than chest 1 at 9 m, so it gets the 10 Wood.
            string saida = mundo.Rodar("item Wood 10", "bau piece_chest_wood 9 wood:1", "bau piece_chest_wood 3 wood:1", "bau piece_chest 1",
                "abrir 3", "clicar Wood shift l", "ver");
            // With L held, the output also names the clicked item.
            Assert.Contains("Item: wood\n", saida);
            Assert.Contains("Foi para outro bau\n", saida);
            Assert.EndsWith("Wood x1", Inicio.Linha(saida, "Bau 1"));
            Assert.EndsWith("Wood x11", Inicio.Linha(saida, "Bau 2"));
            Assert.EndsWith("vazio", Inicio.Linha(saida, "Bau 3"));
        }

        [Fact]
        public void CtrlDireito_VaiParaOBauAbertoESemBauOJogoUsaOItem()
        {
            Mundo mundo = Inicio.Comecar();
            // With no chest open, Ctrl+right on the Axe falls to the game, which equips it. With
            // chest 1 open, Ctrl+right on Wood moves the Wood there.
            string saida = mundo.Rodar("item Wood 10", "item Axe 1 1 Tool", "bau piece_chest 5", "direito Axe ctrl", "abrir 1", "direito Wood ctrl", "ver");
            Assert.Contains("Foi para este bau\n", saida);
            Assert.Equal("Mochila: Axe x1 equipado", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("Wood x10", Inicio.Linha(saida, "Bau 1"));
        }

        [Fact]
        public void Guardar_DeixaFixoEquipadoNaoEmpilhavelEPularENuncaUsaCarroca()
        {
            // Resin is skipped through the Pular setting.
            Mundo mundo = Inicio.Comecar("[Guardar]\nPular = resin\n");
            // Wood is pinned, Sword cannot stack and Torch is equipped by the plain right click.
            // The Cart at 2 m is nearer than the wood chest, yet only Stone moves, into chest 2.
            string saida = mundo.Rodar("item Wood 10", "item Stone 10", "item Sword 1 1 OneHandedWeapon", "item Torch 5 20 Tool", "item Resin 5",
                "clicar Wood alt", "direito Torch", "bau Cart 2", "bau piece_chest_wood 6", "botao Guardar", "ver");
            Assert.Contains("Itens guardados\n", saida);
            Assert.Equal("Mochila: Wood x10 fixo borda, Sword x1, Torch x5 equipado, Resin x5", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("vazio", Inicio.Linha(saida, "Bau 1"));
            Assert.EndsWith("Stone x10", Inicio.Linha(saida, "Bau 2"));
        }

        [Fact]
        public void Grupo_SalvaNoArquivoValeDepoisDeReiniciarEMudaOPular()
        {
            Mundo mundo = Inicio.Comecar();
            // Grupo is pressed with no chest open, then on the empty chest 2, then on chest 1
            // holding Coal and Resin.
            string saida = mundo.Rodar("bau piece_chest_wood 5 Coal:1 Resin:1", "bau piece_chest 3", "botao Grupo", "abrir 2", "botao Grupo",
                "abrir 1", "botao Grupo");
            Assert.Equal("Bau 1: piece_chest_wood(Clone) a 5 m\nBau 2: piece_chest(Clone) a 3 m\nAbre um bau primeiro\nBau vazio\nGrupo grupo10\n", saida);
            // The new group is written to the config file.
            Assert.Contains("grupo10=coal,resin\n", File.ReadAllText(Inicio.Arquivo()));

            // Ctrl with Grupo copies the group's items into Pular, and Shift with Grupo empties
            // Pular.
            mundo.Rodar("botao Grupo ctrl");
            Assert.Contains("Pular = coal,resin\n", File.ReadAllText(Inicio.Arquivo()));
            mundo.Rodar("botao Grupo shift");
            Assert.Contains("Pular = \n", File.ReadAllText(Inicio.Arquivo()));

            // Restarting from the saved file keeps the group, so Coal clicked with the empty chest
            // 2 open goes to chest 1 beside Resin.
            mundo = Inicio.Comecar(File.ReadAllText(Inicio.Arquivo()));
            saida = mundo.Rodar("item Coal 5", "bau piece_chest_wood 4 Resin:1", "bau piece_chest 1", "abrir 2", "clicar Coal shift", "ver");
            Assert.EndsWith("Resin x1, Coal x5", Inicio.Linha(saida, "Bau 1"));
        }

        [Fact]
        public void Voltar_TrazOQueSaiuDaMochilaDesdeQueOBauAbriu()
        {
            Mundo mundo = Inicio.Comecar();
            string saida = mundo.Rodar("item Wood 30", "bau piece_chest_wood 5 wood:1", "bau piece_chest 2", "abrir 2",
                "botao Guardar", "botao Voltar", "botao Voltar", "ver");
            // The second undo finds nothing left to return.
            Assert.Contains("Itens guardados\nItens voltaram\nNada para voltar\n", saida);
            Assert.Equal("Mochila: Wood x30", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("Wood x1", Inicio.Linha(saida, "Bau 1"));
        }

        [Fact]
        public void MoverTudo_EncheOBauAbertoDepoisOMaisPertoDoMesmoTipo()
        {
            Mundo mundo = Inicio.Comecar();
            // Chest 1, the opened one, has one slot. Chest 2 is the same wood chest type and
            // farther away than the plain chest 3.
            string saida = mundo.Rodar("item Wood 60", "bau piece_chest_wood 5 1x1", "bau piece_chest_wood 8", "bau piece_chest 3", "abrir 1",
                "botao Mover Tudo", "ver", "botao Mover Tudo");
            Assert.Contains("Itens movidos\n", saida);
            Assert.EndsWith("Nada para mover\n", saida);
            // The open chest takes one full stack of 50. The remaining 10 go to chest 2 even
            // though chest 3 is nearer, and a second press has nothing to move.
            Assert.EndsWith("Wood x50", Inicio.Linha(saida, "Bau 1"));
            Assert.EndsWith("Wood x10", Inicio.Linha(saida, "Bau 2"));
            Assert.EndsWith("vazio", Inicio.Linha(saida, "Bau 3"));
        }

        [Fact]
        public void Tampa_AbreTocaUmaVezEFechaDepoisDe085Segundos()
        {
            Mundo mundo = Inicio.Comecar();
            // Guardar opens chest 1's lid with a single open sound, and 0.8 s later the lid is
            // still open and in use.
            string saida = mundo.Rodar("item Wood 10", "item Stone 10", "bau piece_chest_wood 3 wood:1 stone:1", "botao Guardar", "ver", "esperar 0.8", "ver");
            Assert.Single(saida.Split('\n'), linha => linha == "Som: sfx_chest_open");
            Assert.StartsWith("Bau 1 (piece_chest_wood(Clone), tampa aberta, em uso)", Inicio.Linha(saida, "Bau 1"));
            // At 0.85 s in total the close sound plays and the lid shows closed.
            saida = mundo.Rodar("esperar 0.05", "ver");
            Assert.StartsWith("Som: sfx_chest_closed\n", saida);
            Assert.StartsWith("Bau 1 (piece_chest_wood(Clone), tampa fechada)", Inicio.Linha(saida, "Bau 1"));
        }

        [Fact]
        public void Desligado_OsCliquesSaoDoJogoENadaEGuardado()
        {
            // With Ligado false, every click is left to the game.
            Mundo mundo = Inicio.Comecar("[Geral]\nLigado = false\n");
            string saida = mundo.Rodar("item Wood 10", "item Stone 10", "bau piece_chest_wood 5 wood:1", "bau piece_chest 2", "abrir 2",
                "clicar Stone alt", "clicar Wood shift", "botao Guardar", "botao Mover Tudo", "ver");
            // The Alt click pins nothing, and the plug-in's buttons leave the Stone in the
            // backpack.
            Assert.Equal("Mochila: Stone x10", Inicio.Linha(saida, "Mochila"));
            Assert.EndsWith("Wood x1", Inicio.Linha(saida, "Bau 1"));
            // The Shift click was the game's own move of all the Wood into the open chest 2, while
            // chest 1 keeps its 1.
            Assert.EndsWith("Wood x10", Inicio.Linha(saida, "Bau 2"));
        }
    }
}
