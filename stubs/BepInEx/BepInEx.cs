// Stand-in for BepInEx, the loader that creates the plug-in, and its config file
// (BepInEx, BepInEx.Configuration): not BepInEx's code. The file is real:
// BepInEx/config/<guid>.cfg under the current folder, read and written with ini-parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly FileIniDataParser leitor = new FileIniDataParser();
        private readonly IniData dados;
        private readonly string caminho;
        private readonly List<ConfigEntryBase> entradas = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            caminho = Path.GetFullPath(configPath);
            leitor.Parser.Configuration.CommentString = "#";
            dados = File.Exists(caminho) ? leitor.ReadFile(caminho) : new IniData();
            dados.Configuration.CommentString = "#";
            if (saveOnInit)
            {
                Save();
            }
        }

        /// <summary>
        /// The value saved in the file when it has one that reads as T, else the default. The file
        /// gets the entry at once.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entrada = new ConfigEntry<T>(section, key, description);
            entrada.Value = defaultValue;
            string salvo = dados[section][key];
            if (salvo != null)
            {
                try
                {
                    entrada.Value = (T)Convert.ChangeType(salvo.Trim(), typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // A value that does not read as T leaves the default, as BepInEx does.
                }
            }

            entradas.Add(entrada);
            Save();
            return entrada;
        }

        // Writes every entry under its section, with its description as a comment.
        public void Save()
        {
            for (int i = 0; i < entradas.Count; i++)
            {
                ConfigEntryBase entrada = entradas[i];
                KeyDataCollection secao = dados[entrada.Secao];
                secao[entrada.Chave] = entrada.Texto();
                secao.GetKeyData(entrada.Chave).Comments = new List<string> { " " + entrada.Descricao };
            }

            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            leitor.WriteFile(caminho, dados);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal readonly string Secao, Chave, Descricao;

        protected ConfigEntryBase(string secao, string chave, string descricao)
        {
            Secao = secao;
            Chave = chave;
            Descricao = descricao;
        }

        internal abstract string Texto();
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string secao, string chave, string descricao) : base(secao, chave, descricao)
        {
        }

        public T Value { get; set; }

        internal override string Texto()
        {
            string texto = Convert.ToString(Value, CultureInfo.InvariantCulture);
            return Value is bool ? texto.ToLowerInvariant() : texto;
        }
    }
}
