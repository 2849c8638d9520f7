// Stand-in for the BepInEx loader: the plug-in attribute and base class, the config file, the log,
// and the loader's call that creates a plug-in and runs its Awake.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		public readonly string GUID, Name, Version;
		public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
	}

	public static class Paths {
		/// <summary>Where each plug-in's cfg file goes; tests point it elsewhere.</summary>
		public static string ConfigPath = Path.Combine("BepInEx", "config");
	}

	public abstract class BaseUnityPlugin : MonoBehaviour {
		public readonly ConfigFile Config;
		protected readonly ManualLogSource Logger;

		protected BaseUnityPlugin() {
			var info = GetType().GetCustomAttribute<BepInPlugin>();
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
			Logger = new ManualLogSource(info.Name);
		}
	}

	namespace Bootstrap {
		public static class Chainloader {
			/// <summary>As the loader does: creates the plug-in and runs its Awake.</summary>
			public static BaseUnityPlugin LoadPlugin(Type tipo) {
				var p = (BaseUnityPlugin)Activator.CreateInstance(tipo);
				tipo.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(p, null);
				return p;
			}
		}
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		public readonly string SourceName;
		public ManualLogSource(string sourceName) { SourceName = sourceName; }
		public void LogInfo(object data) { Console.WriteLine("[Info   :" + SourceName + "] " + data); }
	}
}

namespace BepInEx.Configuration {
	public class ConfigFile {
		public readonly string ConfigFilePath;
		// valores lidos do arquivo, por "seção\nchave"
		private readonly Dictionary<string, string> lidos = new Dictionary<string, string>();
		private readonly List<ConfigEntryBase> entradas = new List<ConfigEntryBase>();

		public ConfigFile(string path) {
			ConfigFilePath = path;
			Reload();
		}

		/// <summary>Reads the file again and hands its values to the entries already bound.</summary>
		public void Reload() {
			lidos.Clear();
			string secao = "";
			foreach (string linha in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()) : new string[0]) {
				int igual = linha.IndexOf('=');
				if (linha.StartsWith("[") && linha.EndsWith("]")) secao = linha.Substring(1, linha.Length - 2);
				else if (!linha.StartsWith("#") && igual > 0)
					lidos[secao + "\n" + linha.Substring(0, igual).Trim()] = linha.Substring(igual + 1).Trim();
			}
			string texto;
			foreach (var e in entradas) if (lidos.TryGetValue(e.Section + "\n" + e.Key, out texto)) e.SetSerializedValue(texto);
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
			return Bind(section, key, defaultValue, new ConfigDescription(description));
		}

		/// <summary>Reads the value from the file, or else the default, kept inside the acceptable values.</summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
			var e = new ConfigEntry<T>(this, section, key, defaultValue, description);
			entradas.Add(e);
			string texto;
			if (lidos.TryGetValue(section + "\n" + key, out texto)) e.SetSerializedValue(texto);
			else e.Value = defaultValue;
			return e;
		}

		/// <summary>Writes every entry under its section, with its description.</summary>
		public void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
			var texto = new List<string>();
			foreach (var secao in entradas.GroupBy(e => e.Section)) {
				texto.Add("[" + secao.Key + "]");
				foreach (var e in secao) {
					texto.Add("");
					texto.Add("## " + e.Description.Description);
					texto.Add(e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture));
				}
				texto.Add("");
			}
			File.WriteAllLines(ConfigFilePath, texto);
		}
	}

	public abstract class ConfigEntryBase {
		public readonly ConfigFile ConfigFile;
		public readonly string Section, Key;
		public readonly ConfigDescription Description;
		public abstract object BoxedValue { get; }
		/// <summary>A value that does not read as the entry's type gives the default.</summary>
		public abstract void SetSerializedValue(string value);

		protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description) {
			ConfigFile = file; Section = section; Key = key; Description = description;
		}
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase {
		public readonly T DefaultValue;
		private T valor;

		public ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
			: base(file, section, key, description) { DefaultValue = defaultValue; valor = defaultValue; }

		/// <summary>Setting it keeps the value inside the acceptable values and saves the file.</summary>
		public T Value {
			get { return valor; }
			set {
				valor = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value, DefaultValue);
				ConfigFile.Save();
			}
		}

		public override object BoxedValue => valor;

		public override void SetSerializedValue(string value) {
			try { Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); } catch { Value = DefaultValue; }
		}
	}

	public class ConfigDescription {
		public readonly string Description;
		public readonly AcceptableValueBase AcceptableValues;
		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) {
			Description = description; AcceptableValues = acceptableValues;
		}
	}

	public abstract class AcceptableValueBase {
		/// <summary>The nearest acceptable value, or the entry's default where there is none.</summary>
		public abstract object Clamp(object value, object defaultValue);
	}

	public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
		public readonly T MinValue, MaxValue;
		public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
		public override object Clamp(object value, object defaultValue) {
			if (MinValue.CompareTo(value) > 0) return MinValue;
			return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
		}
	}

	public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T> {
		public readonly T[] AcceptableValues;
		public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
		public override object Clamp(object value, object defaultValue) {
			return AcceptableValues.Contains((T)value) ? value : defaultValue;
		}
	}
}
