// The host's part, as the game and BepInEx would do it: loads the plug-in, makes the player, the
// inventory screen and the chests, and turns the player's actions into the game's calls. After
// each action it refreshes the screen as the game does each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RotaDoBau.Exemplo
{
    /// <summary>
    /// Drives one game world from text lines. Each line given to Executar becomes a call on the
    /// backpack, the shared screen or a chest, and the screen is refreshed afterwards. The screen
    /// is static and outlives instances. The player, the chests and the item kinds belong to one
    /// instance. A new Mundo hides the screen and replaces Player.m_localPlayer.
    /// </summary>
    public class Mundo
    {
        // One inventory screen a process, as in the game; the plug-in's buttons live on it.
        private static InventoryGui gui;

        /// <summary>
        /// The local player. Its inventory is the backpack that item, clicar and Ver work on.
        /// </summary>
        private readonly Player jogador;
        /// <summary>
        /// Chests in creation order. A chest's number in the commands is its index here plus one,
        /// so "abrir 2" opens baus[1].
        /// </summary>
        private readonly List<Container> baus = new List<Container>();
        /// <summary>
        /// One template item per kind, keyed by the lowercased name, so "wood" and "Wood" are the
        /// same kind.
        /// </summary>
        private readonly Dictionary<string, ItemDrop.ItemData> modelos = new Dictionary<string, ItemDrop.ItemData>();

        /// <summary>
        /// A new start: BepInEx gives a GameObject the Plugin component, whose Awake binds the
        /// settings from the config file and applies the patches. The world starts empty.
        /// </summary>
        public Mundo()
        {
            // A fresh manager object is made for every Mundo, so each start runs the Plugin's
            // Awake anew while the screen below is kept.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // The screen is built once per process. Later Mundos reuse it with whatever has
            // already been added to it.
            if (gui == null)
            {
                gui = CriarTela();
            }

            // Hides first, so no chest opened by an earlier Mundo stays shown on the reused
            // screen.
            gui.Hide();
            Piece.Todas.Clear();
            jogador = new GameObject("Player").AddComponent<Player>();
            // Set before the first refresh, so anything reading Player.m_localPlayer during Update
            // finds this player.
            Player.m_localPlayer = jogador;
            gui.Update();
        }

        public InventoryGui Tela
        {
            get { return gui; }
        }

        private static InventoryGui CriarTela()
        {
            GameObject tela = new GameObject("InventoryGui");
            InventoryGui nova = tela.AddComponent<InventoryGui>();
            // The button sits at Container/TakeAll. Botoes lists the active Buttons under this
            // button's parent, so buttons placed beside it are the ones botao and Ver can find.
            GameObject empilhar = Filho(Filho(tela, "Container"), "TakeAll");
            nova.m_stackAllButton = empilhar.AddComponent<Button>();
            // Pressing it only prints its label, which makes a press visible in the output.
            nova.m_stackAllButton.onClick.AddListener(() => Console.WriteLine("Empilhar tudo"));
            empilhar.AddComponent<Image>();
            // Rotulo reads the first TMP_Text under a button, so this text is the label botao
            // matches and Ver prints.
            Filho(empilhar, "Text").AddComponent<TMP_Text>().text = "Empilhar tudo";
            nova.m_playerGrid = Filho(tela, "PlayerGrid").AddComponent<InventoryGrid>();
            nova.m_containerGrid = Filho(tela, "ContainerGrid").AddComponent<InventoryGrid>();
            return nova;
        }

        private static GameObject Filho(GameObject pai, string nome)
        {
            GameObject filho = new GameObject(nome);
            filho.transform.SetParent(pai.transform, false);
            return filho;
        }

        /// <summary>
        /// Runs one action. Keys named on the line (alt, shift, ctrl, l) are held while it runs.
        /// </summary>
        public void Executar(string linha)
        {
            // Splitting drops empty entries, so runs of spaces do no harm. A blank line or one
            // starting with "#" returns here, before any key is held and without a refresh.
            string[] p = linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#"))
            {
                return;
            }

            List<string> resto = new List<string>();
            // Key words are pulled out wherever they appear. For example, "clicar Wood alt shift"
            // holds LeftAlt and LeftShift and leaves resto as ["Wood"]. A word such as "l" or
            // "ctrl" is therefore always a key, never an argument.
            for (int i = 1; i < p.Length; i++)
            {
                if (!Segurar(p[i]))
                {
                    resto.Add(p[i]);
                }
            }

            // Missing words and out-of-range chest numbers make List throw
            // ArgumentOutOfRangeException, which is an ArgumentException. Bad numbers give
            // FormatException, and an unknown item type gives ArgumentException from Enum.Parse.
            // All of these print "Nao entendi". Any other exception leaves the method after the
            // finally has released the keys.
            try
            {
                switch (p[0].ToLowerInvariant())
                {
                    case "item":
                        // The form is item <name> <amount> [max] [type]. The last two only count
                        // the first time a name is seen.
                        Colocar(jogador.GetInventory(), NovoItem(resto[0], resto[1], resto.Count > 2 ? resto[2] : null, resto.Count > 3 ? resto[3] : null), "Mochila cheia");
                        break;
                    case "bau":
                        NovoBau(resto);
                        break;
                    case "abrir":
                        // Chest numbers start at 1, so "abrir 0" indexes -1 and ends as "Nao
                        // entendi".
                        gui.Show(baus[int.Parse(resto[0]) - 1]);
                        break;
                    case "fechar":
                        gui.Hide();
                        break;
                    case "clicar":
                    case "direito":
                        // Both words share one path. Only the command word chooses a right or a
                        // left click.
                        Clicar(p[0].ToLowerInvariant() == "direito", resto[0]);
                        break;
                    case "botao":
                        // The rest is joined back, so "botao Mover Tudo" looks for the label
                        // "Mover Tudo". Key words were already removed from it.
                        Apertar(string.Join(" ", resto));
                        break;
                    case "esperar":
                        // The amount is read with the invariant culture, so "0.8" means eight
                        // tenths whatever the machine's locale.
                        Time.Avancar(Numero(resto[0]));
                        break;
                    case "ver":
                        Ver();
                        break;
                    default:
                        Console.WriteLine("Comando desconhecido: " + p[0]);
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("Nao entendi: " + linha);
            }
            finally
            {
                // Keys are released whatever happened, so a held key never carries over into the
                // next line or into the refresh below.
                UnityEngine.Input.Seguradas.Clear();
            }

            // Runs after every line that got past the blank and "#" check, even one that was not
            // understood.
            gui.Update();
        }

        /// <summary>
        /// Compares ignoring case and only ever holds the left-hand keys. Any other word returns
        /// false and stays an argument.
        /// </summary>
        private static bool Segurar(string palavra)
        {
            KeyCode tecla;
            switch (palavra.ToLowerInvariant())
            {
                case "alt": tecla = KeyCode.LeftAlt; break;
                case "shift": tecla = KeyCode.LeftShift; break;
                case "ctrl": tecla = KeyCode.LeftControl; break;
                case "l": tecla = KeyCode.L; break;
                default: return false;
            }

            UnityEngine.Input.Seguradas.Add(tecla);
            return true;
        }

        private static float Numero(string texto)
        {
            return float.Parse(texto, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Items of one name share their kind and drop prefab, as in the game; the first mention
        /// sets the max stack (50 unless given) and the item type (Material unless given).
        /// </summary>
        private ItemDrop.ItemData NovoItem(string nome, string quantidade, string maximo, string tipo)
        {
            // The first mention fixes the prefab's name spelling, max stack and type. Later
            // mentions, in any case, ignore their max and type words and clone that first
            // template.
            string chave = nome.ToLowerInvariant();
            if (!modelos.ContainsKey(chave))
            {
                ItemDrop.ItemData modelo = new ItemDrop.ItemData();
                modelo.m_dropPrefab = new GameObject(nome);
                modelo.m_shared = new ItemDrop.ItemData.SharedData();
                modelo.m_shared.m_name = "$item_" + chave;
                // The type word is matched ignoring case, so "consumable" gives
                // ItemType.Consumable. An unknown word throws ArgumentException.
                modelo.m_shared.m_maxStackSize = maximo != null ? int.Parse(maximo) : 50;
                modelo.m_shared.m_itemType = tipo != null
                    ? (ItemDrop.ItemData.ItemType)Enum.Parse(typeof(ItemDrop.ItemData.ItemType), tipo, true)
                    : ItemDrop.ItemData.ItemType.Material;
                modelos[chave] = modelo;
            }

            // Each call returns a new clone whose stack is set to the given amount.
            ItemDrop.ItemData item = modelos[chave].Clone();
            item.m_stack = int.Parse(quantidade);
            return item;
        }

        private static void Colocar(Inventory inv, ItemDrop.ItemData item, string cheio)
        {
            // When AddItem refuses, the message names where it failed and the item is not kept
            // anywhere.
            if (!inv.AddItem(item))
            {
                Console.WriteLine(cheio);
            }
        }

        // bau <tipo> <distancia> [LxA] [nome:quantidade ...]
        private void NovoBau(List<string> p)
        {
            // Named like an instantiated prefab, so "bau piece_chest_wood 5" gives a chest called
            // "piece_chest_wood(Clone)".
            GameObject go = new GameObject(p[0] + "(Clone)");
            // Chests stand on the x axis at the given distance from the origin. For example, "bau
            // piece_chest 2.5" puts one at x = 2.5.
            go.transform.position = new Vector3(Numero(p[1]), 0f, 0f);
            Container bau = go.AddComponent<Container>();
            go.AddComponent<Piece>();
            // Added before its items, so the number printed below matches its place in baus.
            baus.Add(bau);
            // The lid is two children, Open (hidden at first) and Closed. Ver reports the lid from
            // Open's active flag.
            bau.m_open = Filho(go, "Open");
            bau.m_open.SetActive(false);
            bau.m_closed = Filho(go, "Closed");
            // Each chest gets one open and one close effect, each a prefab named after its sound.
            bau.m_openEffects.m_effectPrefabs = new[] { Efeito("sfx_chest_open") };
            bau.m_closeEffects.m_effectPrefabs = new[] { Efeito("sfx_chest_closed") };

            int i = 2;
            // A third word containing "x" is the size, so "2x3" gives width 2 and height 3.
            // Without it the Container keeps the width and height it already had, and items start
            // at the third word.
            if (p.Count > 2 && p[2].Contains("x"))
            {
                string[] tamanho = p[2].Split('x');
                bau.m_width = int.Parse(tamanho[0]);
                bau.m_height = int.Parse(tamanho[1]);
                i = 3;
            }

            // Each remaining word is name:amount, as "Flint:50". Kinds first met here get max
            // stack 50 and type Material.
            for (; i < p.Count; i++)
            {
                string[] partes = p[i].Split(':');
                Colocar(bau.GetInventory(), NovoItem(partes[0], partes[1], null, null), "Bau cheio");
            }

            // The distance is echoed as typed, not as parsed.
            Console.WriteLine("Bau " + baus.Count + ": " + go.name + " a " + p[1] + " m");
        }

        private static EffectList.EffectData Efeito(string nome)
        {
            EffectList.EffectData efeito = new EffectList.EffectData();
            efeito.m_prefab = new GameObject(nome);
            return efeito;
        }

        // The game's left click (Shift gives Move) or right click on a backpack item.
        private void Clicar(bool direito, string nome)
        {
            // Finds the first backpack item whose prefab name matches ignoring case. With several
            // stacks of a kind, the one GetAllItems lists first is clicked.
            ItemDrop.ItemData item = jogador.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name.Equals(nome, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                Console.WriteLine("Item nao esta na mochila: " + nome);
            }
            else if (direito)
            {
                // The item's own slot is passed as the clicked position.
                gui.OnRightClickItem(gui.m_playerGrid, item, item.m_gridPos);
            }
            else
            {
                // Only LeftShift picks the modifier. Other held keys stay readable through Input
                // during the call.
                InventoryGrid.Modifier mod = UnityEngine.Input.GetKey(KeyCode.LeftShift) ? InventoryGrid.Modifier.Move : InventoryGrid.Modifier.Select;
                gui.OnSelectedItem(gui.m_playerGrid, item, item.m_gridPos, mod);
            }
        }

        private static List<Button> Botoes()
        {
            // Only active Buttons are listed, in hierarchy order starting with the stack-all
            // button itself. An inactive button is therefore neither listed nor pressable.
            return new List<Button>(gui.m_stackAllButton.transform.parent.GetComponentsInChildren<Button>(false));
        }

        private static string Rotulo(Button botao)
        {
            // The label is the first active TMP_Text found under the button.
            return botao.GetComponentInChildren<TMP_Text>().text;
        }

        private static void Apertar(string rotulo)
        {
            // The first button whose label matches ignoring case wins.
            Button botao = Botoes().Find(b => Rotulo(b).Equals(rotulo, StringComparison.OrdinalIgnoreCase));
            if (botao == null)
            {
                Console.WriteLine("Botao nao aparece: " + rotulo);
                return;
            }

            // Calls the listeners directly, with no check of the button's state.
            botao.onClick.Invoke();
        }

        private void Ver()
        {
            Console.WriteLine("Mochila: " + Itens(jogador.GetInventory(), gui.m_playerGrid));
            for (int i = 0; i < baus.Count; i++)
            {
                Container bau = baus[i];
                // "tampa" shows whether the Open child is active, and "em uso" whether IsInUse
                // holds. Chests get no frame marks because Itens is given no grid.
                Console.WriteLine("Bau " + (i + 1) + " (" + bau.name + ", tampa " + (bau.m_open.activeSelf ? "aberta" : "fechada")
                    + (bau.IsInUse() ? ", em uso" : "") + "): " + Itens(bau.GetInventory(), null));
            }

            Console.WriteLine("Botoes: " + string.Join(", ", Botoes().ConvertAll(Rotulo)));
        }

        /// <summary>
        /// Each item with its amount and marks: fixo (pinned), borda (its slot shows the green
        /// frame), equipado.
        /// </summary>
        private static string Itens(Inventory inv, InventoryGrid grade)
        {
            List<string> lista = new List<string>();
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                // Marks are added in a fixed order, as in "Wood x10 fixo borda" for a pinned item
                // with its frame shown.
                string texto = item.m_dropPrefab.name + " x" + item.m_stack;
                if (CliquePatch.Fixo(item))
                {
                    texto += " fixo";
                }
                // Only the backpack has a grid to look at. Chests pass null.
                if (grade != null && TemBorda(grade.GetElement(item.m_gridPos.x, item.m_gridPos.y)))
                {
                    texto += " borda";
                }
                if (item.m_equipped)
                {
                    texto += " equipado";
                }
                lista.Add(texto);
            }

            // An inventory with no items prints "vazio".
            return lista.Count > 0 ? string.Join(", ", lista) : "vazio";
        }

        private static bool TemBorda(InventoryElement elemento)
        {
            // Looks only among the slot button's direct children for one named "RotaFixo". If it
            // is missing or inactive, there is no frame.
            Transform borda = elemento.m_button.transform.Find("RotaFixo");
            return borda != null && borda.gameObject.activeSelf;
        }
    }
}
