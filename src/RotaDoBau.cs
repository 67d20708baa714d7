/*
 * Registers a BepInEx plugin that, on load, binds its settings into static config entries and then
 * applies every Harmony patch in the assembly. The entries are static so that patch classes can
 * read them without holding a reference to the plugin. A postfix on the inventory window's
 * container update passes the window to CliquePatch.GarantirBotao each time that update runs.
 * GrupoInfo pairs a group name with a list of item names.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace RotaDoBau
{
    [BepInPlugin("renrivo.RotaDoBau", "Rota do Baú", "1.4.6")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake, so it stays null until the plugin has loaded.
        /// </summary>
        public static Plugin Instancia;
        public static ConfigFile Arquivo;
        public static ConfigEntry<bool> Ligado;
        public static ConfigEntry<float> Distancia;
        public static ConfigEntry<bool> SoEmpilhavel;
        public static ConfigEntry<bool> Aviso;
        public static ConfigEntry<bool> Agrupar;
        public static ConfigEntry<bool> MesmoTipo;
        public static ConfigEntry<string> Grupos, Prefixos, Sufixos, Pular;

        /// <summary>
        /// Default value for the Lista entry: groups are joined by semicolons, and each group is
        /// written as name=item,item. For example, "pedra=stone,flint,obsidian" names a group pedra
        /// with three items.
        /// </summary>
        const string GruposPadrao =
            "valiosos=coins,ruby,amber,amberpearl;" +
            "minerio=copperore,tinore,ironore,silverore,ironscrap,blackmetalscrap,flametalore;" +
            "pedra=stone,flint,obsidian;barras=copper,tin,bronze,iron,silver,blackmetal,flametal;" +
            "madeira=wood,finewood,corewood,roundlog,yggdrasilwood;" +
            "cogumelos=mushroom,mushroomblue,mushroomyellow;" +
            "frutas=blueberries,cloudberry,cloudberries,raspberry,raspberries,honey;" +
            "horta=carrot,turnip,onion;" +
            "comida=cookedmeat,necktailgrilled,fishcooked,serpentmeatcooked,cookedloxmeat,carrotsoup,sausages,queensjam,serpentstew,turnipstew,bloodpudding,onionsoup";

        void Awake()
        {
            Instancia = this;
            Arquivo = Config;
            // Each Bind reads the saved value for its section and key from the config file, or
            // writes the default when that key is absent.
            Ligado = Config.Bind("Geral", "Ligado", true, "Liga o mod.");
            Distancia = Config.Bind("Geral", "Distancia", 15f, "Distancia, em metros, para procurar baus.");
            SoEmpilhavel = Config.Bind("Geral", "SoEmpilhavel", true, "Arma, ferramenta e armadura nao saem do inventario pelo botao Guardar.");
            Aviso = Config.Bind("Geral", "Aviso", true, "Mostra um aviso quando o item muda de bau.");
            Agrupar = Config.Bind("Geral", "Agrupar", true, "Usa grupos, prefixos e sufixos. Minerio vai para bau de minerio, semente vai para bau de semente.");
            MesmoTipo = Config.Bind("Geral", "MesmoTipo", false, "Se nao achar grupo, aceita bau que tenha o mesmo tipo do jogo, como material ou comida.");
            Grupos = Config.Bind("Grupos", "Lista", GruposPadrao, "Grupos separados por ponto e virgula. Exemplo: peixe=fishraw,fishcooked");
            Prefixos = Config.Bind("Grupos", "Prefixos", "trophy,arrow,mead", "Itens que comecam igual ficam juntos. trophy junta os trofeus.");
            Sufixos = Config.Bind("Grupos", "Sufixos", "seeds,pelt,hide,cone", "Itens que terminam igual ficam juntos. seeds junta as sementes.");
            Pular = Config.Bind("Guardar", "Pular", "", "Itens que o botao Guardar nao mexe. Ctrl+clique no botao Grupo adiciona o bau nesta lista.");
            // Patching comes last, so every static entry above is already bound before any patched
            // method can run.
            new Harmony("renrivo.RotaDoBau").PatchAll();
        }
    }

    public class GrupoInfo
    {
        public string Nome;
        public List<string> Itens;
    }

    // Garante o botão toda vez que UpdateContainer roda
    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    public static class BotaoPatch
    {
        /// <summary>
        /// __instance is the InventoryGui whose UpdateContainer has just finished; Harmony fills it
        /// in by matching the parameter name.
        /// </summary>
        static void Postfix(InventoryGui __instance)
        {
            CliquePatch.GarantirBotao(__instance);
        }
    }
}
