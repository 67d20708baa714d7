/*
 * Handles item clicks on the inventory screen and adds four buttons that move items between the
 * player's backpack and nearby chests. A Harmony prefix and postfix around OnSelectedItem pin
 * items on Alt-click and, on Shift-click, let the game move the item first and then redirect it to
 * a better nearby chest. ClicarDireito handles Ctrl-click as a direct move into the open chest.
 * Each successful transfer goes through Mover, which logs an Envio; MarcarSessao snapshots the
 * backpack per open chest so that Voltar can pull items back. Chest choice runs through Escolher's
 * four tiers, with groups and the skip list stored as text in the plugin config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RotaDoBau
{
    // Uso: Alt + clique no item = marca/desmarca o item como fixo.
    // Shift + clique no item = manda para outro bau perto.
    // Ctrl + clique no item = vai para o bau aberto.
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    public static class CliquePatch
    {
        /// <summary>
        /// Reflection handle to the gui's m_currentContainer field, which BauAberto reads to find
        /// the open chest; when the field is not found it is null and BauAberto reports no chest.
        /// </summary>
        private static readonly FieldInfo CampoAberto = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
        /// <summary>
        /// Maps a chest's instance ID to the Time.time of its last effect, so TocarBau can skip
        /// repeats closer than 0.8 s and a batch of moves into one chest plays once.
        /// </summary>
        private static readonly Dictionary<int, float> UltimoSom = new Dictionary<int, float>();

        /// <summary>
        /// The buttons are created once and reused; GarantirBotao rebuilds one only when the
        /// reference compares equal to null, which also covers a destroyed Unity object.
        /// </summary>
        private static Button botaoGuardar;
        private static Button botaoGrupo;
        private static Button botaoVoltar;
        private static Button botaoMover;
        /// <summary>
        /// Set by Prefix when a Shift-click on a backpack item with a chest open should be
        /// redirected. Postfix acts only while it is true and clears it.
        /// </summary>
        private static bool armado;
        /// <summary>
        /// Whether the open chest already held an item with the same shared name before the game's
        /// move. Postfix uses it to tell a merge into an existing stack from a fresh placement.
        /// </summary>
        private static bool abertoJaTinha;
        /// <summary>
        /// Last InventoryGui seen. The button callbacks take no arguments, so they find the open
        /// chest through this field.
        /// </summary>
        private static InventoryGui guiAtual;
        /// <summary>
        /// Transfers made in the current session, newest last. Voltar replays them backwards when
        /// the count comparison brings nothing back.
        /// </summary>
        private static List<Envio> envios = new List<Envio>();
        /// <summary>
        /// Backpack counts per ChaveStack key, taken when the session started. Voltar compares the
        /// current backpack against it.
        /// </summary>
        private static Dictionary<string, int> sessaoItens;
        /// <summary>
        /// Instance ID of the chest that was open when the session began, or 0 when none was. The
        /// start value int.MinValue matches no real ID.
        /// </summary>
        private static int sessaoBau = int.MinValue;

        /// <summary>
        /// One logged transfer: the receiving chest plus the name, amount, quality, world level and
        /// variant. Puxar uses these fields to find the same stacks again.
        /// </summary>
        private class Envio
        {
            public Container Bau;
            public string Nome;
            public int Quantidade;
            public int Qualidade;
            public int Nivel;
            public int Variante;
        }

        /// <summary>
        /// Stores the gui, clones any missing button from the stack-all button, and returns early
        /// when the gui or that template is absent. Last, it calls MarcarSessao so that a newly
        /// opened chest starts a fresh session.
        /// </summary>
        public static void GarantirBotao(InventoryGui gui)
        {
            guiAtual = gui;
            if (gui == null || gui.m_stackAllButton == null)
            {
                return;
            }

            if (botaoGuardar == null)
            {
                // Guarda tudo da mochila nos baus perto.
                botaoGuardar = CriarBotao(gui, "RotaDoBauGuardar", "Guardar", 1, new Color(0.35f, 0.62f, 0.38f, 1f), GuardarTudo);
            }

            if (botaoGrupo == null)
            {
                // Clique junta os itens do bau aberto em grupo. Ctrl + clique marca para pular. Shift desmarca.
                botaoGrupo = CriarBotao(gui, "RotaDoBauGrupo", "Grupo", 2, new Color(0.75f, 0.62f, 0.25f, 1f), ClicarGrupo);
            }

            if (botaoVoltar == null)
            {
                // Desfaz o último movimento desta sessão.
                botaoVoltar = CriarBotao(gui, "RotaDoBauVoltar", "Voltar", 3, new Color(0.72f, 0.32f, 0.24f, 1f), Voltar);
            }

            if (botaoMover == null)
            {
                // Leva os itens da mochila para este mesmo baú.
                botaoMover = CriarBotao(gui, "RotaDoBauMover", "Mover Tudo", 4, new Color(0.22f, 0.48f, 0.72f, 1f), MoverTudo);
                // The longer label needs a width of 132, against the 104 that CriarBotao gives
                // every button.
                RectTransform rect = botaoMover.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(132f, 28f);
            }

            // Mover Tudo only makes sense with a chest open, so it is hidden otherwise.
            botaoMover.gameObject.SetActive(BauAberto(gui) != null);
            MarcarSessao();
        }

        /// <summary>
        /// Clones the template under the same parent. The onClick event is replaced rather than
        /// extended, so the clone fires only acao and not the listeners copied from the original.
        /// </summary>
        private static Button CriarBotao(InventoryGui gui, string nome, string titulo, int linha, Color cor, UnityAction acao)
        {
            Button novo = UnityEngine.Object.Instantiate<Button>(gui.m_stackAllButton, gui.m_stackAllButton.transform.parent);
            novo.name = nome;
            novo.onClick = new Button.ButtonClickedEvent();
            novo.onClick.AddListener(acao);

            RectTransform posicao = gui.m_stackAllButton.GetComponent<RectTransform>();
            RectTransform rect = novo.GetComponent<RectTransform>();
            rect.anchorMin = posicao.anchorMin;
            rect.anchorMax = posicao.anchorMax;
            rect.pivot = posicao.pivot;
            // With the anchors and pivot copied, the offset below is measured from the same
            // reference as the original. Row 1 sits 180 to the right at the same height; row 4
            // sits 180 to the right and 102 lower (-34 × 3).
            rect.sizeDelta = new Vector2(104f, 28f);
            // Estes botões ficam à direita do botão original, um por linha.
            rect.anchoredPosition = posicao.anchoredPosition + new Vector2(180f, -34f * (linha - 1));
            // Moving it last among its siblings draws it above them.
            novo.transform.SetAsLastSibling();

            // Color and label are set only when the clone has an Image and a TMP_Text child;
            // otherwise the template's look is kept.
            Image img = novo.GetComponent<Image>();
            if (img != null)
            {
                img.color = cor;
            }

            TMP_Text txt = novo.GetComponentInChildren<TMP_Text>();
            if (txt != null)
            {
                txt.text = titulo;
            }

            return novo;
        }

        /// <summary>
        /// Either Alt key counts.
        /// </summary>
        private static bool Alt()
        {
            return Tecla(KeyCode.LeftAlt) || Tecla(KeyCode.RightAlt);
        }

        /// <summary>
        /// The pin is kept in the item's custom data under "renrivo.fixo"; only the value "1"
        /// counts as pinned.
        /// </summary>
        public static bool Fixo(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null)
            {
                return false;
            }

            string valor;
            return item.m_customData.TryGetValue("renrivo.fixo", out valor) && valor == "1";
        }

        /// <summary>
        /// Creates the custom data dictionary when it is missing. Unpinning removes the key rather
        /// than storing another value, and Fixo treats a missing key as not pinned.
        /// </summary>
        private static void AlternarFixo(ItemDrop.ItemData item)
        {
            if (item.m_customData == null)
            {
                item.m_customData = new Dictionary<string, string>();
            }

            if (Fixo(item))
            {
                item.m_customData.Remove("renrivo.fixo");
            }
            else
            {
                item.m_customData["renrivo.fixo"] = "1";
            }
        }

        /// <summary>
        /// Reduces a container's object name to a comparable kind. The name is cut at the first
        /// '(', then trimmed and lowercased: "Box(Clone)" gives "box". A '(' at index 0 is not cut.
        /// A null chest or an empty name gives "".
        /// </summary>
        private static string TipoBau(Container bau)
        {
            if (bau == null)
            {
                return "";
            }

            string nome = bau.gameObject.name;
            if (string.IsNullOrEmpty(nome))
            {
                return "";
            }

            int parenteses = nome.IndexOf('(');
            if (parenteses > 0)
            {
                nome = nome.Substring(0, parenteses);
            }

            return nome.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Finds the nearest chest, other than the open one, whose TipoBau equals tipo and that has
        /// room for the item. An empty tipo returns null, so unnamed chests never match. MoverTudo
        /// uses it for overflow.
        /// </summary>
        private static Container AcharMesmoBau(Player player, Container aberto, ItemDrop.ItemData item, string tipo)
        {
            if (tipo.Length == 0)
            {
                return null;
            }

            List<Piece> encontrados = new List<Piece>();
            // The container may sit on the piece itself or on one of its parents, so both are
            // checked.
            Piece.GetAllPiecesInRadius(player.transform.position, Plugin.Distancia.Value, encontrados);
            Container melhor = null;
            float menor = float.MaxValue;
            for (int i = 0; i < encontrados.Count; i++)
            {
                Piece piece = encontrados[i];
                if (piece == null)
                {
                    continue;
                }

                Container candidato = piece.GetComponent<Container>();
                if (candidato == null)
                {
                    candidato = piece.GetComponentInParent<Container>();
                }
                if (candidato == null || candidato == aberto)
                {
                    continue;
                }
                // A chest in use is skipped unless TocarBau marked it in use for its own lid
                // animation, which is tracked in TampaNossa.
                if (candidato.IsInUse() && !TampaNossa.Contains(candidato.GetInstanceID()))
                {
                    continue;
                }
                if (NomeInseguro(candidato.gameObject.name))
                {
                    continue;
                }

                if (TipoBau(candidato) != tipo)
                {
                    continue;
                }

                Inventory inv = candidato.GetInventory();
                if (inv == null || !Cabe(inv, item))
                {
                    continue;
                }

                // Strict < keeps the first of several chests at the same distance.
                float dist = Vector3.Distance(player.transform.position, candidato.transform.position);
                if (dist < menor)
                {
                    menor = dist;
                    melhor = candidato;
                }
            }

            return melhor;
        }

        /// <summary>
        /// Looks up the legacy Input.GetKey through reflection on every call. When the type or the
        /// method is absent it returns false, so every modifier check reads as not pressed.
        /// </summary>
        private static bool Tecla(KeyCode tecla)
        {
            Type tipo = Type.GetType("UnityEngine.Input, UnityEngine.InputLegacyModule");
            if (tipo == null)
            {
                return false;
            }

            MethodInfo getKey = tipo.GetMethod("GetKey", new Type[] { typeof(KeyCode) });
            if (getKey == null)
            {
                return false;
            }

            return (bool)getKey.Invoke(null, new object[] { tecla });
        }

        /// <summary>
        /// Returns the container the gui currently shows, or null when the gui is null, the field
        /// was not found, or no chest is open.
        /// </summary>
        private static Container BauAberto(InventoryGui gui)
        {
            if (gui == null || CampoAberto == null)
            {
                return null;
            }

            return CampoAberto.GetValue(gui) as Container;
        }

        /// <summary>
        /// Harmony runs this before OnSelectedItem, and a false return skips the game's handler.
        /// The Alt pin check comes before the Ligado check, pinned items are kept from Shift-moving
        /// out of the backpack, and only a Shift-click in the backpack with a chest open arms
        /// Postfix, while the game still makes its own move.
        /// </summary>
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod)
        {
            // Cleared first so that an armed flag left from an earlier click cannot trigger
            // Postfix.
            armado = false;
            guiAtual = __instance;

            // Alt + clique marca o item como fixo.
            if (Plugin.Ligado.Value && item != null && item.m_shared != null && grid == __instance.m_playerGrid && Alt())
            {
                AlternarFixo(item);
                return false;
            }

            if (!Plugin.Ligado.Value)
            {
                return true;
            }

            if (item == null || item.m_shared == null)
            {
                return true;
            }

            // Item marcado como fixo nao sai para nenhum bau.
            if (Fixo(item) && mod == InventoryGrid.Modifier.Move && grid == __instance.m_playerGrid)
            {
                return false;
            }

            // So interceptamos o Shift + clique no inventario do jogador.
            if (mod != InventoryGrid.Modifier.Move || grid != __instance.m_playerGrid)
            {
                return true;
            }

            // Equipped items and items PodeMexer refuses keep the game's normal Shift-click, with
            // no redirect.
            if (item.m_equipped || !PodeMexer(item))
            {
                return true;
            }

            // L mostra a chave do item.
            if (Tecla(KeyCode.L))
            {
                AvisarSempre("Item: " + Chave(item));
            }

            Container aberto = BauAberto(__instance);
            if (aberto == null || aberto.GetInventory() == null)
            {
                return true;
            }

            // Armed only here, after every early return, so Postfix never runs without a chest
            // open.
            armado = true;
            // Checked before the game moves the item; afterwards the chest would contain it
            // anyway.
            abertoJaTinha = aberto.GetInventory().ContainsItemByName(item.m_shared.m_name);
            return true;
        }

        // Ctrl + clique = vai direto para o bau aberto.
        public static bool ClicarDireito(InventoryGui gui, InventoryGrid grid, ItemDrop.ItemData item)
        {
            // Returns true to leave the click alone and false once it has tried the move. Any
            // Ctrl-click on an unequipped backpack item with a chest open is consumed, even when
            // the chest is full.
            if (!Plugin.Ligado.Value || gui == null || item == null || item.m_shared == null || item.m_equipped)
            {
                return true;
            }

            if (grid != gui.m_playerGrid)
            {
                return true;
            }

            if (!Tecla(KeyCode.LeftControl) && !Tecla(KeyCode.RightControl))
            {
                return true;
            }

            guiAtual = gui;

            Container aberto = BauAberto(gui);
            if (aberto == null || aberto.GetInventory() == null)
            {
                // Sem bau aberto: deixa o jogo usar o clique normal.
                return true;
            }

            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null)
            {
                return true;
            }

            // Called before Mover so that the snapshot predates this move and the logged Envio
            // belongs to the session of this chest.
            MarcarSessao();

            // Mover returns true when any part of the stack moved, so a partial move still reports
            // success.
            if (Mover(player.GetInventory(), aberto, item))
            {
                if (Plugin.Aviso.Value)
                {
                    player.Message(MessageHud.MessageType.Center, "Foi para este bau");
                }
            }
            else if (Plugin.Aviso.Value)
            {
                player.Message(MessageHud.MessageType.Center, "Bau cheio");
            }

            return false;
        }

        /// <summary>
        /// Runs after the game's handler and works out where the item ended up. If it is still in
        /// the backpack, the chest refused it; if it is new to the open chest and landed there, it
        /// is pulled out again. In both cases it is moved to the chest Escolher picks, with the
        /// open chest excluded.
        /// </summary>
        private static void Postfix(InventoryGui __instance, ItemDrop.ItemData item)
        {
            if (!armado || item == null || item.m_shared == null)
            {
                return;
            }

            // Cleared before any further return, so one click redirects at most once.
            armado = false;

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            Container aberto = BauAberto(__instance);
            Inventory mochila = player.GetInventory();

            // Both checks look for the clicked item object itself, not for any stack of the same
            // name.
            bool ficou = mochila != null && mochila.ContainsItem(item);
            bool foiParaAberto = aberto != null && aberto.GetInventory() != null
                && aberto.GetInventory().ContainsItem(item);

            // O bau aberto ja tinha esse item e o jogo juntou la: fica como esta.
            if (abertoJaTinha && !ficou)
            {
                return;
            }

            Inventory origem;
            if (!abertoJaTinha && foiParaAberto)
            {
                origem = aberto.GetInventory();
            }
            else if (ficou)
            {
                origem = mochila;
            }
            else
            {
                // The item is in neither inventory, so there is nothing to redirect.
                return;
            }

            // aceitaQualquer takes the value of ficou. A refused item may go to any chest with
            // space, while an item that landed in the open chest leaves it only for a chest that
            // matches by item, group or type.
            Container destino = Escolher(player, aberto, item, ficou, true);
            if (!Mover(origem, destino, item))
            {
                return;
            }

            if (Plugin.Aviso.Value)
            {
                string texto = ficou ? "Bau cheio, foi para outro" : "Foi para outro bau";
                player.Message(MessageHud.MessageType.Center, texto);
            }
        }

        // Junta os itens do bau aberto em um grupo.
        private static void ClicarGrupo()
        {
            // Reads the distinct keys in the open chest. Ctrl adds them to the skip list, Shift
            // removes them, and a plain click merges them into a saved group. Ctrl is tested
            // first, so Ctrl+Shift adds.
            Container aberto = BauAberto(guiAtual);
            if (aberto == null || aberto.GetInventory() == null)
            {
                AvisarSempre("Abre um bau primeiro");
                return;
            }

            List<string> chaves = ChavesDoInventario(aberto.GetInventory());
            if (chaves.Count == 0)
            {
                AvisarSempre("Bau vazio");
                return;
            }

            if (Tecla(KeyCode.LeftControl) || Tecla(KeyCode.RightControl))
            {
                // Ctrl: esses itens nao entram na guarda geral.
                MudarPular(chaves, true);
                AvisarSempre("Esses itens nao entram no Guardar");
                return;
            }

            if (Tecla(KeyCode.LeftShift) || Tecla(KeyCode.RightShift))
            {
                // Shift: volta esses itens a serem guardados.
                MudarPular(chaves, false);
                AvisarSempre("Esses itens voltam a ser guardados");
                return;
            }

            string nomeGrupo = JuntarGrupo(chaves);
            AvisarSempre("Grupo " + nomeGrupo);
        }

        // Guarda os itens da mochila nos baus perto.
        private static void GuardarTudo()
        {
            // Sweeps the backpack in up to 4 passes and stops after a pass that moves nothing. It
            // skips items PodeMexer refuses, pinned items and skip-listed keys. Escolher is called
            // with pularAberto false, so the open chest can receive items too.
            if (!Plugin.Ligado.Value)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null)
            {
                return;
            }

            Container aberto = BauAberto(guiAtual);
            Inventory mochila = player.GetInventory();

            int total = 0;
            MarcarSessao();
            // An item that found no chest early in a pass can match one that received a related
            // item later in the same pass, so extra passes give it another try.
            for (int volta = 0; volta < 4; volta++)
            {
                bool andou = false;
                // The list is copied because Mover removes items from the backpack while the loop
                // runs.
                List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>(mochila.GetAllItems());
                for (int i = 0; i < itens.Count; i++)
                {
                    ItemDrop.ItemData item = itens[i];
                    if (!PodeMexer(item) || Fixo(item))
                    {
                        continue;
                    }

                    // Item que ja saiu da mochila.
                    if (!mochila.ContainsItem(item))
                    {
                        continue;
                    }

                    // The skip list is matched on Chave, the same key ClicarGrupo adds with Ctrl.
                    if (ListaContem(Plugin.Pular.Value, Chave(item)))
                    {
                        continue;
                    }

                    Container destino = Escolher(player, aberto, item, true, false);
                    if (Mover(mochila, destino, item))
                    {
                        andou = true;
                        total++;
                    }
                }

                if (!andou)
                {
                    break;
                }
            }

            if (total > 0 && Plugin.Aviso.Value)
            {
                player.Message(MessageHud.MessageType.Center, "Itens guardados");
            }
        }

        // Leva os itens da mochila para o baú que está aberto.
        private static void MoverTudo()
        {
            // Moves backpack items into the open chest while it has room, then into the nearest
            // chest of the same kind, in up to 8 passes. Unlike GuardarTudo, it ignores PodeMexer
            // and the skip list, so unstackable items move too; equipped and pinned items stay.
            if (!Plugin.Ligado.Value)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null)
            {
                return;
            }

            Container aberto = BauAberto(guiAtual);
            if (aberto == null || aberto.GetInventory() == null)
            {
                AvisarSempre("Abre um bau primeiro");
                return;
            }

            Inventory mochila = player.GetInventory();
            // Computed once; AcharMesmoBau compares other chests against this kind.
            string tipoAberto = TipoBau(aberto);

            int total = 0;
            MarcarSessao();
            for (int volta = 0; volta < 8; volta++)
            {
                bool andou = false;
                List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>(mochila.GetAllItems());
                for (int i = 0; i < itens.Count; i++)
                {
                    ItemDrop.ItemData item = itens[i];
                    if (item == null || item.m_shared == null || item.m_equipped || Fixo(item))
                    {
                        continue;
                    }
                    if (!mochila.ContainsItem(item))
                    {
                        continue;
                    }

                    Container destino = null;
                    if (Cabe(aberto.GetInventory(), item))
                    {
                        destino = aberto;
                    }
                    else
                    {
                        // Outro baú do mesmo tipo.
                        destino = AcharMesmoBau(player, aberto, item, tipoAberto);
                    }

                    if (Mover(mochila, destino, item))
                    {
                        andou = true;
                        total++;
                    }
                }

                if (!andou)
                {
                    break;
                }
            }

            if (Plugin.Aviso.Value)
            {
                // Unlike GuardarTudo, it reports even when nothing moved.
                player.Message(MessageHud.MessageType.Center, total > 0 ? "Itens movidos" : "Nada para mover");
            }
        }

        private static void Voltar()
        {
            // Tries PuxarDiferenca first and replays the logged sends, newest first, only when
            // that brought nothing back. Afterwards the log is cleared and the snapshot is
            // retaken, so a second Voltar compares against the backpack as it is now.
            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null)
            {
                AvisarSempre("Nada para voltar");
                return;
            }

            MarcarSessao();
            int trazidos = PuxarDiferenca(player);
            if (trazidos == 0)
            {
                for (int i = envios.Count - 1; i >= 0; i--)
                {
                    if (Puxar(player, envios[i]))
                    {
                        trazidos++;
                    }
                }
            }

            envios = new List<Envio>();
            sessaoItens = Contar(player.GetInventory());
            AvisarSempre(trazidos > 0 ? "Itens voltaram" : "Nada para voltar");
        }

        /// <summary>
        /// Starts a new session when there is no snapshot yet or the open chest differs from the
        /// session's chest (0 when none is open). While the same chest stays open, repeated calls
        /// keep the first snapshot and the first log.
        /// </summary>
        private static void MarcarSessao()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null)
            {
                return;
            }

            Container aberto = BauAberto(guiAtual);
            int idAberto = aberto != null ? aberto.GetInstanceID() : 0;
            if (sessaoItens != null && idAberto == sessaoBau)
            {
                return;
            }

            sessaoBau = idAberto;
            sessaoItens = Contar(player.GetInventory());
            envios = new List<Envio>();
        }

        /// <summary>
        /// Sums stack sizes per ChaveStack key and skips equipped items. For example, stacks of 30
        /// and 20 of one name at quality 1, variant 0, level 0 give "name|1|0|0" → 50. A null
        /// inventory gives an empty map.
        /// </summary>
        private static Dictionary<string, int> Contar(Inventory inv)
        {
            Dictionary<string, int> itens = new Dictionary<string, int>();
            if (inv == null)
            {
                return itens;
            }

            List<ItemDrop.ItemData> lista = inv.GetAllItems();
            for (int i = 0; i < lista.Count; i++)
            {
                ItemDrop.ItemData item = lista[i];
                if (item == null || item.m_shared == null || item.m_equipped)
                {
                    continue;
                }

                string chave = ChaveStack(item);
                int atual = itens.ContainsKey(chave) ? itens[chave] : 0;
                itens[chave] = atual + item.m_stack;
            }

            return itens;
        }

        /// <summary>
        /// Unlike Chave, this keeps the shared name together with quality, variant and world level,
        /// so stacks that differ in any of them are counted apart. PuxarChave splits it back on
        /// '|'.
        /// </summary>
        private static string ChaveStack(ItemDrop.ItemData item)
        {
            return item.m_shared.m_name + "|" + item.m_quality + "|" + item.m_variant + "|" + item.m_worldLevel;
        }

        /// <summary>
        /// For each snapshot key whose count has dropped, asks PuxarChave for the missing amount.
        /// It returns how many keys got anything back, not an item count. Keys that are new since
        /// the snapshot, and counts that grew, are ignored.
        /// </summary>
        private static int PuxarDiferenca(Player player)
        {
            if (sessaoItens == null)
            {
                return 0;
            }

            Dictionary<string, int> atuais = Contar(player.GetInventory());
            int total = 0;
            foreach (KeyValuePair<string, int> parSessao in sessaoItens)
            {
                string chave = parSessao.Key;
                int quantidadeSessao = parSessao.Value;
                int atual = atuais.ContainsKey(chave) ? atuais[chave] : 0;
                int faltando = quantidadeSessao - atual;
                if (faltando <= 0)
                {
                    continue;
                }

                if (PuxarChave(player, chave, faltando))
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Walks BausPerto in order, with the open chest first, and asks Puxar for what is still
        /// missing. The backpack count is measured before and after each call because Puxar only
        /// returns a bool. For example, if 50 are needed and chest A gives 30 and chest B gives 20,
        /// restante reaches 0. It returns true when at least one item arrived.
        /// </summary>
        private static bool PuxarChave(Player player, string chave, int quantidade)
        {
            string[] partes = chave.Split('|');
            if (partes.Length < 4)
            {
                return false;
            }

            string nome = partes[0];
            // The parts come from ChaveStack, so positions 1 to 3 are the integers it wrote.
            int qualidade = int.Parse(partes[1]);
            int variante = int.Parse(partes[2]);
            int nivel = int.Parse(partes[3]);
            int restante = quantidade;

            // Rebuilt in ChaveStack's format so it matches the keys Contar produces.
            string marca = nome + "|" + qualidade + "|" + variante + "|" + nivel;
            List<Container> baus = BausPerto(player);
            for (int i = 0; i < baus.Count && restante > 0; i++)
            {
                int antes = Quantidade(player.GetInventory(), marca);
                Envio pedido = new Envio();
                pedido.Bau = baus[i];
                pedido.Nome = nome;
                pedido.Quantidade = restante;
                pedido.Qualidade = qualidade;
                pedido.Variante = variante;
                pedido.Nivel = nivel;
                Puxar(player, pedido);
                int depois = Quantidade(player.GetInventory(), marca);
                int entrou = depois - antes;
                if (entrou > 0)
                {
                    restante -= entrou;
                }
            }

            return restante < quantidade;
        }

        /// <summary>
        /// Recounts the whole inventory through Contar and reads one key; a missing key means 0.
        /// </summary>
        private static int Quantidade(Inventory inv, string marca)
        {
            Dictionary<string, int> itens = Contar(inv);
            if (!itens.ContainsKey(marca))
            {
                return 0;
            }

            return itens[marca];
        }

        /// <summary>
        /// Lists the open chest first, then every container within the configured distance, raised
        /// to at least 30, without duplicates and without names NomeInseguro rejects. Unlike Achar,
        /// it does not skip chests in use or check for space.
        /// </summary>
        private static List<Container> BausPerto(Player player)
        {
            List<Container> baus = new List<Container>();
            Container aberto = BauAberto(guiAtual);
            if (aberto != null)
            {
                baus.Add(aberto);
            }

            float distancia = Plugin.Distancia.Value;
            if (distancia < 30f)
            {
                distancia = 30f;
            }

            List<Piece> pecas = new List<Piece>();
            Piece.GetAllPiecesInRadius(player.transform.position, distancia, pecas);
            for (int i = 0; i < pecas.Count; i++)
            {
                Piece piece = pecas[i];
                if (piece == null)
                {
                    continue;
                }

                Container bau = piece.GetComponent<Container>();
                if (bau == null)
                {
                    bau = piece.GetComponentInParent<Container>();
                }
                if (bau == null || baus.Contains(bau))
                {
                    continue;
                }
                if (NomeInseguro(bau.gameObject.name))
                {
                    continue;
                }

                baus.Add(bau);
            }

            return baus;
        }

        /// <summary>
        /// Takes up to envio.Quantidade of stacks with the exact name, quality, variant and level
        /// out of the chest and into the backpack. For example, asking for 25 from stacks of 20 and
        /// 10 takes 20, then 5. It stops at the first stack the backpack refuses and returns true
        /// when anything moved.
        /// </summary>
        private static bool Puxar(Player player, Envio envio)
        {
            if (envio == null || envio.Bau == null || envio.Quantidade <= 0)
            {
                return false;
            }

            Inventory origem = envio.Bau.GetInventory();
            Inventory mochila = player.GetInventory();
            if (origem == null || mochila == null)
            {
                return false;
            }

            // When this client does not own the chest's network object, ownership is claimed
            // before the chest inventory is changed; Mover does the same for its destination.
            ZNetView zNet = envio.Bau.GetComponent<ZNetView>();
            if (zNet != null && zNet.IsValid() && !zNet.IsOwner())
            {
                zNet.ClaimOwnership();
            }

            int restante = envio.Quantidade;
            // Iterates over a copy because RemoveItem changes the chest's list.
            List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>(origem.GetAllItems());
            for (int i = 0; i < itens.Count && restante > 0; i++)
            {
                ItemDrop.ItemData item = itens[i];
                if (item == null || item.m_shared == null)
                {
                    continue;
                }
                if (item.m_shared.m_name != envio.Nome)
                {
                    continue;
                }
                if (item.m_quality != envio.Qualidade || item.m_variant != envio.Variante || item.m_worldLevel != envio.Nivel)
                {
                    continue;
                }

                int pegar = item.m_stack < restante ? item.m_stack : restante;
                ItemDrop.ItemData copia = item.Clone();
                copia.m_stack = pegar;
                copia.m_equipped = false;

                // The clone is added to the backpack before anything leaves the chest. On a
                // refusal the chest keeps that stack untouched, and the result reflects earlier
                // stacks.
                if (!mochila.AddItem(copia))
                {
                    return restante < envio.Quantidade;
                }

                origem.RemoveItem(item, pegar);
                restante -= pegar;
            }

            return restante < envio.Quantidade;
        }

        /// <summary>
        /// Tries the tiers in order, and the first tier that finds a chest wins, with the nearest
        /// chest in that tier chosen. Tiers 1 and 2 depend on config switches, and tier 3 depends
        /// on aceitaQualquer.
        /// </summary>
        private static Container Escolher(Player player, Container aberto, ItemDrop.ItemData item, bool aceitaQualquer, bool pularAberto)
        {
            // 1) Ja tem esse mesmo item: completa stack normal.
            Container achado = Achar(player, aberto, item, 0, pularAberto);

            // 2) Itens do mesmo grupo: espada, faca, machado etc juntam juntos.
            if (achado == null && Plugin.Agrupar.Value)
            {
                achado = Achar(player, aberto, item, 1, pularAberto);
            }

            // 3) Mesmo tipo: todas as armas, todos os alimentos, e assim vai.
            if (achado == null && Plugin.MesmoTipo.Value)
            {
                achado = Achar(player, aberto, item, 2, pularAberto);
            }

            // 4) Qualquer bau com espaco.
            if (achado == null && aceitaQualquer)
            {
                achado = Achar(player, aberto, item, 3, pularAberto);
            }

            return achado;
        }

        // 0 = mesmo item
        // 1 = mesmo grupo
        // 2 = mesmo tipo
        // 3 = qualquer coisa
        private static Container Achar(Player player, Container aberto, ItemDrop.ItemData item, int modo, bool pularAberto)
        {
            // Scans pieces within the configured distance for containers. It skips the open chest
            // when pularAberto is set, chests in use other than the open one or those held by
            // TampaNossa, rejected names, and chests without room, then applies the test for modo.
            // The nearest match wins.
            List<Piece> encontrados = new List<Piece>();
            Piece.GetAllPiecesInRadius(player.transform.position, Plugin.Distancia.Value, encontrados);

            Container melhor = null;
            float menor = float.MaxValue;
            string nome = item.m_shared.m_name;
            string chave = Chave(item);

            for (int i = 0; i < encontrados.Count; i++)
            {
                Piece piece = encontrados[i];
                if (piece == null)
                {
                    continue;
                }

                Container candidato = piece.GetComponent<Container>();
                if (candidato == null)
                {
                    candidato = piece.GetComponentInParent<Container>();
                }
                if (candidato == null)
                {
                    continue;
                }
                if (pularAberto && candidato == aberto)
                {
                    continue;
                }

                // The open chest is in use by this player, so it stays a candidate unless
                // pularAberto excluded it above.
                if (candidato.IsInUse() && candidato != aberto && !TampaNossa.Contains(candidato.GetInstanceID()))
                {
                    continue;
                }
                if (NomeInseguro(candidato.gameObject.name))
                {
                    continue;
                }

                Inventory inv = candidato.GetInventory();
                if (inv == null || !Cabe(inv, item))
                {
                    continue;
                }

                bool serve;
                if (modo == 0)
                {
                    // Tier 0 matches the shared name anywhere in the chest, regardless of quality
                    // or level.
                    serve = inv.ContainsItemByName(nome);
                }
                else if (modo == 1)
                {
                    // Tier 1 compares Chave strings against saved groups and affixes; see
                    // CombinaGrupo.
                    serve = CombinaGrupo(inv, chave);
                }
                else if (modo == 2)
                {
                    serve = TemMesmoTipo(inv, item.m_shared.m_itemType);
                }
                else
                {
                    serve = true;
                }

                if (!serve)
                {
                    continue;
                }

                float dist = Vector3.Distance(player.transform.position, candidato.transform.position);
                if (dist < menor)
                {
                    menor = dist;
                    melhor = candidato;
                }
            }

            return melhor;
        }

        /// <summary>
        /// Moves the item with MoveItemToThis, then measures what left the source. If the item is
        /// still there, the amount is the drop in its stack; if not, it is the whole starting
        /// stack. For example, 40 with 15 accepted leaves 25, so 15 is logged. It returns false
        /// when there is no destination, the source is the destination, or nothing moved.
        /// </summary>
        private static bool Mover(Inventory origem, Container destino, ItemDrop.ItemData item)
        {
            if (origem == null || destino == null || destino.GetInventory() == null)
            {
                return false;
            }

            if (destino.GetInventory() == origem)
            {
                return false;
            }

            ZNetView zNet = destino.GetComponent<ZNetView>();
            if (zNet != null && zNet.IsValid() && !zNet.IsOwner())
            {
                zNet.ClaimOwnership();
            }

            // These values are captured before the move because afterwards the item may be gone or
            // its stack changed.
            int antes = item.m_stack;
            string nomeItem = item.m_shared.m_name;
            int qualidadeItem = item.m_quality;
            int nivelItem = item.m_worldLevel;
            int variante = item.m_variant;

            destino.GetInventory().MoveItemToThis(origem, item);

            bool ficou = origem.ContainsItem(item);
            int quantidadeTransferida = ficou ? antes - item.m_stack : antes;

            if (quantidadeTransferida <= 0)
            {
                return false;
            }

            Envio novoEnvio = new Envio();
            novoEnvio.Bau = destino;
            novoEnvio.Nome = nomeItem;
            novoEnvio.Quantidade = quantidadeTransferida;
            novoEnvio.Qualidade = qualidadeItem;
            novoEnvio.Nivel = nivelItem;
            novoEnvio.Variante = variante;
            // Only transfers that actually moved something are logged, so Voltar never replays an
            // empty send.
            envios.Add(novoEnvio);

            TocarBau(destino);
            return true;
        }

        // Abre a tampa e toca o som do bau que recebeu itens.
        private static void TocarBau(Container bau)
        {
            // Throttles each chest to one effect per 0.8 s. A chest other than the open one is
            // marked in use, added to TampaNossa and shown with its lid open. The open effects
            // play 0.6 above the chest, with the chest's ZSFX as a fallback when there are none,
            // and a coroutine undoes the lid state.
            if (bau == null)
            {
                return;
            }

            int id = bau.GetInstanceID();
            float agora = Time.time;
            if (UltimoSom.ContainsKey(id))
            {
                float antes = UltimoSom[id];
                if (agora - antes < 0.8f)
                {
                    return;
                }
            }
            UltimoSom[id] = agora;

            // The lid states are read before AbrirTampa changes them, so FecharDepois can put back
            // exactly what was there.
            bool eAberto = bau == BauAberto(guiAtual);
            bool abertoLigado = bau.m_open != null && bau.m_open.activeSelf;
            bool fechadoLigado = bau.m_closed != null && bau.m_closed.activeSelf;

            if (!eAberto)
            {
                bau.SetInUse(true);
                // Because SetInUse(true) would otherwise hide this chest from Achar and
                // AcharMesmoBau, it is listed here so later moves can still pick it.
                TampaNossa.Add(id);
                AbrirTampa(bau, true);
            }

            Vector3 posBau = bau.transform.position + Vector3.up * 0.6f;
            TocarEfeito(bau.m_openEffects, posBau, true);

            if (!TemEfeito(bau.m_openEffects))
            {
                TocarZsfx(bau);
            }

            if (Plugin.Instancia != null)
            {
                // Without a plugin instance no coroutine runs, and the lid and in-use mark stay as
                // set above.
                Plugin.Instancia.StartCoroutine(FecharDepois(bau, eAberto, abertoLigado, fechadoLigado));
            }
        }

        // Joga a tampa do bau pra cima. O prefab tem dois objetos: m_closed e m_open.
        private static void AbrirTampa(Container bau, bool abrir)
        {
            // The two lid objects are toggled opposite to each other; either may be missing.
            if (bau.m_open != null)
            {
                bau.m_open.SetActive(abrir);
            }

            if (bau.m_closed != null)
            {
                bau.m_closed.SetActive(!abrir);
            }
        }

        private static bool TemEfeito(EffectList lista)
        {
            // Has something to play only when the list exists and holds at least one prefab.
            return lista != null && lista.m_effectPrefabs != null && lista.m_effectPrefabs.Length > 0;
        }

        /// <summary>
        /// Plays the chest's effect list at the chest and, when the player is more than 4 away,
        /// again 1.2 above the player. With an empty list it falls back to the inventory screen's
        /// open or close effect at the player, or at the chest when there is no player.
        /// </summary>
        private static void TocarEfeito(EffectList lista, Vector3 posBau, bool abrir)
        {
            Quaternion rot = Quaternion.identity;
            Player player = Player.m_localPlayer;
            Vector3 posJogador = posBau;
            if (player != null)
            {
                posJogador = player.transform.position + Vector3.up * 1.2f;
            }

            if (TemEfeito(lista))
            {
                lista.Create(posBau, rot);

                // Toca tambem junto do jogador se o bau estiver longe dele.
                if (player != null && Vector3.Distance(player.transform.position, posBau) > 4f)
                {
                    lista.Create(posJogador, rot);
                }
                return;
            }

            InventoryGui gui = InventoryGui.instance;
            if (gui == null)
            {
                return;
            }

            EffectList som = abrir ? gui.m_openInventoryEffects : gui.m_closeInventoryEffects;
            if (TemEfeito(som))
            {
                som.Create(posJogador, rot);
            }
        }

        /// <summary>
        /// Waits 0.85 s, a little longer than the 0.8 s throttle, then plays the close effects and
        /// removes the chest from TampaNossa. If the chest was not the open one at the start and is
        /// not open now, it releases the in-use mark and restores the recorded lid states.
        /// </summary>
        private static IEnumerator FecharDepois(Container bau, bool jaAberto, bool abertoLigado, bool fechadoLigado)
        {
            yield return new WaitForSeconds(0.85f);
            if (bau != null)
            {
                TocarEfeito(bau.m_closeEffects, bau.transform.position + Vector3.up * 0.6f, false);
                TampaNossa.Remove(bau.GetInstanceID());

                if (!jaAberto && bau != BauAberto(guiAtual))
                {
                    bau.SetInUse(false);

                    // Volta a tampa do jeito que estava.
                    if (bau.m_open != null)
                    {
                        bau.m_open.SetActive(abertoLigado);
                    }
                    if (bau.m_closed != null)
                    {
                        bau.m_closed.SetActive(fechadoLigado);
                    }
                }
            }
        }

        private static void TocarZsfx(Container bau)
        {
            // Passing true also finds ZSFX on inactive children. At most the first two are played.
            ZSFX[] sons = bau.GetComponentsInChildren<ZSFX>(true);
            if (sons == null)
            {
                return;
            }

            for (int i = 0; i < sons.Length && i < 2; i++)
            {
                if (sons[i] != null)
                {
                    sons[i].Play();
                }
            }
        }

        // Itens que nao deve mexer para nao estragar stacks.
        private static bool PodeMexer(ItemDrop.ItemData item)
        {
            // Refuses null and equipped items; when SoEmpilhavel is on, items whose max stack is 1
            // or less are refused as well.
            if (item == null || item.m_shared == null)
            {
                return false;
            }

            if (item.m_equipped)
            {
                return false;
            }

            if (Plugin.SoEmpilhavel.Value && item.m_shared.m_maxStackSize <= 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts when a partial stack with the same name and world level has free space, even
        /// with no empty slots. Otherwise it needs an empty slot and CanAddItem for a single unit.
        /// </summary>
        private static bool Cabe(Inventory inv, ItemDrop.ItemData item)
        {
            // Merge junta no stack existente, mesmo se o bau estiver "cheio" de slots.
            if (inv.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) > 0)
            {
                return true;
            }

            return inv.GetEmptySlots() > 0 && inv.CanAddItem(item, 1);
        }

        /// <summary>
        /// True when the chest holds a different key that shares a saved group or an affix with
        /// chave. Identical keys are skipped because tier 0 already covers them; an empty key never
        /// matches.
        /// </summary>
        private static bool CombinaGrupo(Inventory inv, string chave)
        {
            if (chave.Length == 0)
            {
                return false;
            }

            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                string outra = Chave(itens[i]);
                if (outra.Length == 0 || outra == chave)
                {
                    continue;
                }

                // Mesmo grupo pela lista OU pelo mesmo prefixo/sufixo.
                if (MesmoGrupo(chave, outra) || MesmoAfixo(chave, outra))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TemMesmoTipo(Inventory inv, ItemDrop.ItemData.ItemType tipo)
        {
            // None and Misc are excluded so that broad categories do not pull unrelated items
            // together.
            if (tipo == ItemDrop.ItemData.ItemType.None || tipo == ItemDrop.ItemData.ItemType.Misc)
            {
                return false;
            }

            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                ItemDrop.ItemData outro = itens[i];
                if (outro == null || outro.m_shared == null)
                {
                    continue;
                }

                if (outro.m_shared.m_itemType == tipo)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Distinct non-empty Chave values, in the order first seen.
        /// </summary>
        private static List<string> ChavesDoInventario(Inventory inv)
        {
            List<string> chaves = new List<string>();
            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                string chave = Chave(itens[i]);
                if (chave.Length == 0 || chaves.Contains(chave))
                {
                    continue;
                }

                chaves.Add(chave);
            }

            return chaves;
        }

        /// <summary>
        /// Adds the chest's keys to a group. When several saved groups share a key, the biggest one
        /// (the first on a tie) absorbs the others, which are emptied and dropped, so each key ends
        /// in one group. With no match, a new group "grupo" + (count + 1) is made, or the next free
        /// number when that name is taken. Saved at once.
        /// </summary>
        private static string JuntarGrupo(List<string> chaves)
        {
            List<GrupoInfo> grupos = LerGrupos();
            List<GrupoInfo> batem = new List<GrupoInfo>();

            for (int i = 0; i < grupos.Count; i++)
            {
                if (Intersecta(grupos[i].Itens, chaves))
                {
                    batem.Add(grupos[i]);
                }
            }

            GrupoInfo alvo;
            if (batem.Count == 0)
            {
                alvo = new GrupoInfo();
                // For example, with grupo1 and grupo3 saved, the count gives grupo3, which is
                // taken, so grupo4 is used.
                int numero = grupos.Count + 1;
                while (GrupoComNome(grupos, "grupo" + numero))
                {
                    numero++;
                }

                alvo.Nome = "grupo" + numero;
                alvo.Itens = new List<string>();
                grupos.Add(alvo);
            }
            else
            {
                // Ties keep the earlier group because only a strictly larger list replaces it.
                alvo = batem[0];
                for (int i = 1; i < batem.Count; i++)
                {
                    if (batem[i].Itens.Count > alvo.Itens.Count)
                    {
                        alvo = batem[i];
                    }
                }
            }

            for (int i = 0; i < chaves.Count; i++)
            {
                if (!alvo.Itens.Contains(chaves[i]))
                {
                    alvo.Itens.Add(chaves[i]);
                }
            }

            // Tira os grupos antigos para o item nao ficar em dois lugares.
            for (int i = 0; i < batem.Count; i++)
            {
                if (batem[i] == alvo)
                {
                    continue;
                }

                for (int e = 0; e < batem[i].Itens.Count; e++)
                {
                    string item = batem[i].Itens[e];
                    if (!alvo.Itens.Contains(item))
                    {
                        alvo.Itens.Add(item);
                    }
                }
                batem[i].Itens.Clear();
            }

            // Remove grupos vazios.
            for (int i = grupos.Count - 1; i >= 0; i--)
            {
                if (grupos[i].Itens.Count == 0)
                {
                    grupos.RemoveAt(i);
                }
            }

            SalvarGrupos(grupos);
            return alvo.Nome;
        }

        /// <summary>
        /// GrupoDaChave returns the first saved group that contains the key; an empty result means
        /// the key is in no group, and two ungrouped keys never match.
        /// </summary>
        private static bool MesmoGrupo(string a, string b)
        {
            string grupoA = GrupoDaChave(a);
            string grupoB = GrupoDaChave(b);
            return grupoA.Length > 0 && grupoA == grupoB;
        }

        /// <summary>
        /// Compares the longest configured prefix of each key, then the longest suffix. For
        /// example, with the prefix list "iron", "ironsword" and "ironnails" match. Neither
        /// comparison matches when no affix applies.
        /// </summary>
        private static bool MesmoAfixo(string a, string b)
        {
            string preA = Afixo(Plugin.Prefixos.Value, a, true);
            string preB = Afixo(Plugin.Prefixos.Value, b, true);
            if (preA.Length > 0 && preA == preB)
            {
                return true;
            }

            string sufA = Afixo(Plugin.Sufixos.Value, a, false);
            string sufB = Afixo(Plugin.Sufixos.Value, b, false);
            return sufA.Length > 0 && sufA == sufB;
        }

        /// <summary>
        /// Re-reads and parses the config on every call, so an edit takes effect at once.
        /// </summary>
        private static string GrupoDaChave(string chave)
        {
            List<GrupoInfo> grupos = LerGrupos();
            for (int i = 0; i < grupos.Count; i++)
            {
                if (grupos[i].Itens.Contains(chave))
                {
                    return grupos[i].Nome;
                }
            }

            return "";
        }

        private static bool GrupoComNome(List<GrupoInfo> grupos, string nome)
        {
            for (int i = 0; i < grupos.Count; i++)
            {
                if (grupos[i].Nome == nome)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the longest entry of the comma list that starts or ends the key, or "" when none
        /// does. Separar lowercases the entries, matching the lowercase keys from Chave.
        /// </summary>
        private static string Afixo(string lista, string chave, bool prefixo)
        {
            List<string> afixos = Separar(lista);
            string melhor = "";
            for (int i = 0; i < afixos.Count; i++)
            {
                string parte = afixos[i];
                bool bate = prefixo ? chave.StartsWith(parte) : chave.EndsWith(parte);
                if (bate && parte.Length > melhor.Length)
                {
                    melhor = parte;
                }
            }

            return melhor;
        }

        /// <summary>
        /// Parses "name=key,key;name=key". Parts with no '=' or with '=' first, and groups with no
        /// items, are dropped; names are lowercased.
        /// </summary>
        private static List<GrupoInfo> LerGrupos()
        {
            List<GrupoInfo> grupos = new List<GrupoInfo>();
            if (Plugin.Grupos == null || string.IsNullOrEmpty(Plugin.Grupos.Value))
            {
                return grupos;
            }

            string[] partes = Plugin.Grupos.Value.Split(';');
            for (int i = 0; i < partes.Length; i++)
            {
                string parte = partes[i].Trim();
                int igual = parte.IndexOf('=');
                if (igual <= 0)
                {
                    continue;
                }

                GrupoInfo grupo = new GrupoInfo();
                grupo.Nome = parte.Substring(0, igual).Trim().ToLowerInvariant();
                grupo.Itens = Separar(parte.Substring(igual + 1));
                if (grupo.Nome.Length > 0 && grupo.Itens.Count > 0)
                {
                    grupos.Add(grupo);
                }
            }

            return grupos;
        }

        /// <summary>
        /// Writes the same format back without empty groups, then saves the config file.
        /// </summary>
        private static void SalvarGrupos(List<GrupoInfo> grupos)
        {
            string texto = "";
            for (int i = 0; i < grupos.Count; i++)
            {
                if (grupos[i].Itens.Count == 0)
                {
                    continue;
                }

                if (texto.Length > 0)
                {
                    texto += ";";
                }
                texto += grupos[i].Nome + "=" + Juntar(grupos[i].Itens);
            }

            Plugin.Grupos.Value = texto;
            Plugin.Arquivo.Save();
        }

        /// <summary>
        /// Adds or removes keys while keeping the order and avoiding duplicates, then saves the
        /// config.
        /// </summary>
        private static void MudarPular(List<string> chaves, bool adicionar)
        {
            List<string> lista = Separar(Plugin.Pular.Value);
            for (int i = 0; i < chaves.Count; i++)
            {
                if (adicionar)
                {
                    if (!lista.Contains(chaves[i]))
                    {
                        lista.Add(chaves[i]);
                    }
                }
                else
                {
                    lista.Remove(chaves[i]);
                }
            }

            Plugin.Pular.Value = Juntar(lista);
            Plugin.Arquivo.Save();
        }

        private static bool ListaContem(string lista, string chave)
        {
            List<string> itens = Separar(lista);
            return itens.Contains(chave);
        }

        /// <summary>
        /// Splits on commas, trims, lowercases, and drops empty and duplicate entries; null or ""
        /// gives an empty list.
        /// </summary>
        private static List<string> Separar(string texto)
        {
            List<string> lista = new List<string>();
            if (string.IsNullOrEmpty(texto))
            {
                return lista;
            }

            string[] partes = texto.Split(',');
            for (int i = 0; i < partes.Length; i++)
            {
                string item = partes[i].Trim().ToLowerInvariant();
                if (item.Length > 0 && !lista.Contains(item))
                {
                    lista.Add(item);
                }
            }

            return lista;
        }

        /// <summary>
        /// Joins with a bare comma, which Separar reads back.
        /// </summary>
        private static string Juntar(List<string> lista)
        {
            string texto = "";
            for (int i = 0; i < lista.Count; i++)
            {
                if (texto.Length > 0)
                {
                    texto += ",";
                }
                texto += lista[i];
            }
            return texto;
        }

        private static bool Intersecta(List<string> a, List<string> b)
        {
            for (int i = 0; i < a.Count; i++)
            {
                if (b.Contains(a[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the drop prefab's name, falling back to the shared name, lowercased with a leading
        /// "$item_" removed: "$item_wood" gives "wood". It returns "" when neither name exists.
        /// </summary>
        private static string Chave(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return "";
            }

            // Usa o nome do prefab; sem ele, o nome do item.
            string nome = "";
            if (item.m_dropPrefab != null)
            {
                nome = item.m_dropPrefab.name;
            }
            if (string.IsNullOrEmpty(nome) && item.m_shared != null)
            {
                nome = item.m_shared.m_name;
            }

            if (string.IsNullOrEmpty(nome))
            {
                return "";
            }

            nome = nome.ToLowerInvariant();
            if (nome.StartsWith("$item_"))
            {
                nome = nome.Substring(6);
            }

            return nome;
        }

        private static void AvisarSempre(string texto)
        {
            Player player = Player.m_localPlayer;
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, texto);
            }
        }

        /// <summary>
        /// Case-insensitive substring test; a null or empty name counts as rejected. Rejected
        /// containers are left out of every chest search here.
        /// </summary>
        private static bool NomeInseguro(string nome)
        {
            if (string.IsNullOrEmpty(nome))
            {
                return true;
            }

            string baixo = nome.ToLowerInvariant();
            return baixo.Contains("ship")
                || baixo.Contains("karve")
                || baixo.Contains("cart")
                || baixo.Contains("wagon")
                || baixo.Contains("tombstone")
                || baixo.Contains("obliterator");
        }

        /// <summary>
        /// Instance IDs of chests TocarBau marked in use for the lid animation; FecharDepois
        /// removes each one.
        /// </summary>
        private static readonly HashSet<int> TampaNossa = new HashSet<int>();
    }
}
