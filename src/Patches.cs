using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace RotaDoBau;

// ---------- CLIQUE DIREITO no item do baú ----------
// Intercepta o botão direito.
[HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
public static class CliqueDireitoPatch
{
    private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
    {
        // Harmony skips the game's own right-click handling when this returns false and runs it
        // after when it returns true.
        return CliquePatch.ClicarDireito(__instance, grid, item);
    }
}

// ---------- BORDA VERDE por fora do slot fixo ----------
// Roda toda vez que a grade do baú atualiza os elementos. Desenha/ esconde
// um filho "RotaFixo" direto no slot (sem mexer no arte do jogo), de forma que
// a borda fica exatamente na área do slot.
[HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
public static class BordaPatch
{
    private static readonly FieldInfo CampoInventario = AccessTools.Field(typeof(InventoryGrid), "m_inventory");
    private static readonly FieldInfo CampoElementos = AccessTools.Field(typeof(InventoryGrid), "m_elements");

    private static Sprite ponto;

    private static void Postfix(InventoryGrid __instance)
    {
        // The private fields are found by name, so if either lookup failed the patch draws nothing
        // rather than throwing.
        if (__instance == null || CampoInventario == null || CampoElementos == null) return;
        var inv = (Inventory)CampoInventario.GetValue(__instance);
        var elementos = (List<InventoryElement>)CampoElementos.GetValue(__instance);
        if (inv == null || elementos == null) return;

        for (int i = 0; i < elementos.Count; i++)
        {
            var el = elementos[i];
            if (el == null || el.m_button == null) continue;
            ItemDrop.ItemData item = inv.GetItemAt(el.Position.x, el.Position.y);

            var existente = el.m_button.transform.Find("RotaFixo");
            bool fixo = Plugin.Ligado.Value && CliquePatch.Fixo(item);
            if (!fixo)
            {
                // Hidden, not destroyed, so the same frame is reused when the item is pinned
                // again.
                if (existente != null) existente.gameObject.SetActive(false);
                continue;
            }

            if (existente == null) existente = CriarBorda(el.m_button.transform);
            existente.gameObject.SetActive(true);
            // Later siblings render on top, so this keeps the frame above the slot's other
            // children.
            existente.SetAsLastSibling(); // por cima do fundo
        }
    }

    // Moldura verde FINA na borda interna do slot (4 tiras). Não mexe no arte
    // do jogo e nunca encosta nos slots vizinhos.
    private static Transform CriarBorda(Transform pai)
    {
        var root = new GameObject("RotaFixo");
        root.transform.SetParent(pai, false);
        var rt = root.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        var cor = new Color(0.15f, 0.95f, 0.25f, 1f);
        const float espessura = 3f;

        // Each strip stretches along one edge with zero extra length and is pivoted on that edge,
        // so it lies 3 units thick inside the slot; corners overlap in the same colour.
        Barra(root.transform, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, espessura), cor); // cima
        Barra(root.transform, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 0), new Vector2(0, espessura), cor); // baixo
        Barra(root.transform, new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 0.5f), new Vector2(espessura, 0), cor); // esquerda
        Barra(root.transform, new Vector2(1, 0), new Vector2(1, 1), new Vector2(1, 0.5f), new Vector2(espessura, 0), cor); // direita

        return root.transform;
    }

    private static void Barra(Transform pai, Vector2 ancoraMin, Vector2 ancoraMax, Vector2 pivo, Vector2 tamanho, Color cor)
    {
        var go = new GameObject("faixa");
        go.transform.SetParent(pai, false);
        var rt = go.AddComponent<RectTransform>();
        rt.anchorMin = ancoraMin;
        rt.anchorMax = ancoraMax;
        rt.pivot = pivo;
        rt.sizeDelta = tamanho;
        rt.anchoredPosition = Vector2.zero;
        var img = go.AddComponent<Image>();
        img.sprite = Ponto();
        img.color = cor;
        // Clicks must pass through to the slot button underneath.
        img.raycastTarget = false;
    }

    private static Sprite Ponto()
    {
        // One shared 1x1 white sprite serves every strip, and the colour tints it.
        if (ponto != null) return ponto;
        var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        ponto = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        return ponto;
    }
}
