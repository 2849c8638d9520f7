using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Exemplo {
	/// <summary>
	/// The host example: does the loader's part and the game's, and no more. It loads the plug-in,
	/// makes the local player and a second client's view of the same ZDO, and runs the frames that
	/// each typed command asks for.
	/// </summary>
	public class Anfitriao {
		private const float Quadro = 1f / 60f;
		public readonly Player jogador;
		public readonly VisEquipment visual, outro;

		public Anfitriao() {
			var zdo = new ZDO();
			var vista = new ZNetView(zdo, true);
			visual = new VisEquipment(vista);
			jogador = new Player(vista, visual);
			Player.m_localPlayer = jogador;
			outro = new VisEquipment(new ZNetView(zdo, false));
		}

		// 60 quadros por segundo de jogo, com o botão de guardar apertado ou não; ao menos um
		private void Rodar(float segundos, bool botao) {
			for (int i = 0; i < Math.Max(1, (int)Math.Round(segundos / Quadro)); i++) {
				Time.time += Quadro;
				ZInput.SetButton("Hide", botao);
				jogador.Update();
				visual.UpdateVisuals();
				outro.UpdateVisuals();
			}
		}

		public ItemDrop.ItemData Item(string nome) {
			return jogador.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == nome);
		}

		/// <summary>Runs one command and returns what it shows, or one line saying it could not be read.</summary>
		public string Executar(string linha) {
			string[] p = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try {
				switch (p[0]) {
					case "dar":
						var anexo = p.Length > 3 ? Enum.Parse<ItemDrop.ItemData.ItemType>(p[3]) : ItemDrop.ItemData.ItemType.None;
						jogador.GetInventory().AddItem(new ItemDrop.ItemData(p[1], Enum.Parse<ItemDrop.ItemData.ItemType>(p[2]), anexo));
						break;
					case "equipar": jogador.EquipItem(Item(p[1])); break;
					case "largar": jogador.DropItem(Item(p[1])); break;
					case "apertar": Rodar(float.Parse(p[1], CultureInfo.InvariantCulture), true); break;
					case "esperar": Rodar(float.Parse(p[1], CultureInfo.InvariantCulture), false); return "";
					case "recarregar": Plugin.Config.Reload(); break;
					case "ver":
						return "mãos: " + jogador.GetRightItem() + " " + jogador.GetLeftItem() + "\njogador:\n" + Ossos(visual) + "outro:\n" + Ossos(outro);
					default: throw new FormatException();
				}
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException) {
				return "não entendi: " + linha;
			}
			Rodar(0, false);
			return "";
		}

		/// <summary>Each bone with the name and world position of what hangs from it.</summary>
		public static string Ossos(VisEquipment v) {
			string texto = "";
			Transform espinha = v.m_backTool.parent;
			for (int i = 0; i < espinha.childCount; i++) {
				Transform osso = espinha.GetChild(i);
				for (int j = 0; j < osso.childCount; j++)
					texto += "  " + osso.gameObject.name + ": " + osso.GetChild(j).gameObject.name + " " + osso.GetChild(j).position + "\n";
			}
			return texto;
		}

		public static BaseUnityPlugin Plugin;

		public static void Main() {
			Plugin = Chainloader.LoadPlugin(typeof(Coldre.Coldre));
			var a = new Anfitriao();
			Console.WriteLine("comandos: dar NOME TIPO [ANEXO], equipar NOME, largar NOME, apertar SEGUNDOS, esperar SEGUNDOS, ver, recarregar");
			string linha;
			while ((linha = Console.ReadLine()) != null) {
				string r = a.Executar(linha);
				if (r != "") Console.WriteLine(r);
			}
		}
	}
}
