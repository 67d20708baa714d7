// Stand-in for the game's own classes that src/ calls and patches (global namespace): not the
// game's code. Inventories, chests, pieces and the inventory screen's clicks work for real; sound,
// effects and the network are plain, and the HUD prints to the console.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;

        // The copy shares m_shared, as items of one kind do, and has custom data of its own.
        public ItemData Clone()
        {
            ItemData copia = (ItemData)MemberwiseClone();
            copia.m_customData = new Dictionary<string, string>(m_customData);
            return copia;
        }

        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize = 1;
            public ItemType m_itemType = ItemType.Material;
        }

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Tool,
            Trophy,
            Misc
        }
    }
}

/// <summary>
/// A grid of slots. Items of one kind (name, quality, variant, world level) stack up to their max.
/// </summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Inventory(int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth()
    {
        return m_width;
    }

    public int GetHeight()
    {
        return m_height;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        return m_inventory.Find(item => item.m_gridPos.x == x && item.m_gridPos.y == y);
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    public bool ContainsItemByName(string name)
    {
        return m_inventory.Exists(item => item.m_shared.m_name == name);
    }

    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    public int FindFreeStackSpace(string name, int worldLevel)
    {
        int espaco = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_worldLevel == worldLevel)
            {
                espaco += item.m_shared.m_maxStackSize - item.m_stack;
            }
        }

        return espaco;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        int quantidade = stack > 0 ? stack : item.m_stack;
        int espaco = GetEmptySlots() * item.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData outro in m_inventory)
        {
            if (MesmaPilha(outro, item))
            {
                espaco += item.m_shared.m_maxStackSize - outro.m_stack;
            }
        }

        return espaco >= quantidade;
    }

    /// <summary>
    /// Fills stacks of the same kind, then free slots, the item itself in the last; false and
    /// nothing changed when it does not fit.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }

        int restante = item.m_stack - Empilhar(item);
        while (restante > 0)
        {
            ItemDrop.ItemData parte = restante > item.m_shared.m_maxStackSize ? item.Clone() : item;
            parte.m_stack = Math.Min(restante, item.m_shared.m_maxStackSize);
            VagaLivre(out parte.m_gridPos);
            m_inventory.Add(parte);
            restante -= parte.m_stack;
        }

        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }

        return true;
    }

    /// <summary>
    /// Moves what fits: stacks of the same kind first, then the item itself into a free slot. What
    /// does not fit stays in fromInventory with its stack lowered.
    /// </summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        int restante = item.m_stack - Empilhar(item);
        if (restante > 0 && VagaLivre(out Vector2i vaga))
        {
            fromInventory.m_inventory.Remove(item);
            item.m_stack = restante;
            item.m_gridPos = vaga;
            m_inventory.Add(item);
        }
        else if (restante == 0)
        {
            fromInventory.m_inventory.Remove(item);
        }
        else
        {
            item.m_stack = restante;
        }
    }

    private static bool MesmaPilha(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        return a != b && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality
            && a.m_variant == b.m_variant && a.m_worldLevel == b.m_worldLevel;
    }

    // Tops up the stacks of the same kind from the item's stack; returns how many went in.
    private int Empilhar(ItemDrop.ItemData item)
    {
        int restante = item.m_stack;
        foreach (ItemDrop.ItemData outro in m_inventory)
        {
            if (restante > 0 && MesmaPilha(outro, item) && outro.m_stack < item.m_shared.m_maxStackSize)
            {
                int entra = Math.Min(item.m_shared.m_maxStackSize - outro.m_stack, restante);
                outro.m_stack += entra;
                restante -= entra;
            }
        }

        return item.m_stack - restante;
    }

    // First free slot, row by row.
    private bool VagaLivre(out Vector2i vaga)
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    vaga = new Vector2i(x, y);
                    return true;
                }
            }
        }

        vaga = new Vector2i();
        return false;
    }
}

public class Container : MonoBehaviour
{
    public int m_width = 4, m_height = 2;
    public GameObject m_open, m_closed;
    public EffectList m_openEffects = new EffectList(), m_closeEffects = new EffectList();
    private Inventory m_inventory;
    private bool m_inUse;

    // Made on first use, at the size the host's part set.
    public Inventory GetInventory()
    {
        if (m_inventory == null)
        {
            m_inventory = new Inventory(m_width, m_height);
        }

        return m_inventory;
    }

    public bool IsInUse()
    {
        return m_inUse;
    }

    public void SetInUse(bool inUse)
    {
        m_inUse = inUse;
    }
}

public class Piece : MonoBehaviour
{
    // Every piece in the world.
    public static readonly List<Piece> Todas = new List<Piece>();

    private void Awake()
    {
        Todas.Add(this);
    }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in Todas)
        {
            if (Vector3.Distance(p, piece.transform.position) < radius)
            {
                pieces.Add(piece);
            }
        }
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory(8, 4);

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    // The HUD shows the text; here it is printed.
    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine(msg);
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft,
        Center
    }
}

// Plain: there is no network, so this machine owns every object.
public class ZNetView : MonoBehaviour
{
    public bool IsValid()
    {
        return true;
    }

    public bool IsOwner()
    {
        return true;
    }

    public void ClaimOwnership()
    {
    }
}

// Plain: no sound is played.
public class ZSFX : MonoBehaviour
{
    public void Play()
    {
    }
}

// Plain: no sound or particles; what would play is printed.
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot)
    {
        foreach (EffectData efeito in m_effectPrefabs)
        {
            Console.WriteLine("Som: " + efeito.m_prefab.name);
        }

        return new GameObject[0];
    }

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class InventoryElement
{
    public Button m_button;
    public Vector2i Position;
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move
    }

    private Inventory m_inventory;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public InventoryElement GetElement(int x, int y)
    {
        return m_elements.Find(e => e.Position.x == x && e.Position.y == y);
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    // The game's refresh of the grid: one element, with its button, a slot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int largura = m_inventory.GetWidth(), altura = m_inventory.GetHeight();
        if (m_elements.Count == largura * altura)
        {
            return;
        }

        foreach (InventoryElement velho in m_elements)
        {
            velho.m_button.transform.SetParent(null, false);
        }
        m_elements.Clear();
        for (int y = 0; y < altura; y++)
        {
            for (int x = 0; x < largura; x++)
            {
                GameObject slot = new GameObject("slot");
                slot.transform.SetParent(transform, false);
                InventoryElement elemento = new InventoryElement();
                elemento.m_button = slot.AddComponent<Button>();
                elemento.Position = new Vector2i(x, y);
                m_elements.Add(elemento);
            }
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_stackAllButton;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public EffectList m_openInventoryEffects = new EffectList(), m_closeInventoryEffects = new EffectList();
    private Container m_currentContainer;

    private void Awake()
    {
        instance = this;
    }

    // Opening a chest shows it here and puts it in use.
    public void Show(Container container)
    {
        Hide();
        m_currentContainer = container;
        container.SetInUse(true);
    }

    public void Hide()
    {
        if (m_currentContainer != null)
        {
            m_currentContainer.SetInUse(false);
        }
        m_currentContainer = null;
    }

    // The game's refresh of the screen, each frame.
    public void Update()
    {
        Player player = Player.m_localPlayer;
        m_playerGrid.UpdateInventory(player.GetInventory(), player, null);
        UpdateContainer(player);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateContainer(Player player)
    {
        if (m_currentContainer != null)
        {
            m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), player, null);
        }
    }

    // The game's left click: with Move (Shift) the item goes between the backpack and the open chest.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (item == null || mod != InventoryGrid.Modifier.Move || m_currentContainer == null)
        {
            return;
        }

        Inventory mochila = Player.m_localPlayer.GetInventory();
        Inventory bau = m_currentContainer.GetInventory();
        if (grid == m_playerGrid)
        {
            bau.MoveItemToThis(mochila, item);
        }
        else
        {
            mochila.MoveItemToThis(bau, item);
        }
    }

    // The game's right click uses the item: a weapon or tool is equipped or put away.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
            || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool))
        {
            item.m_equipped = !item.m_equipped;
        }
    }
}
