/*
 * Registers the mod as a BepInEx plugin. On Awake it binds every setting to a static config entry,
 * and the rest of the mod reads those entries directly, for example Coldre.Limite and Coldre.Ativo
 * in Costas and Coldre.FerramentasTambem in Maos. After the binds it applies all Harmony patches
 * in the assembly. The order matters: patched methods read these entries, so they must exist
 * before PatchAll runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Coldre {
	// as armas vão para o corpo ao serem guardadas
	[BepInPlugin(GUID, "Coldre", VERSAO)]
	public class Coldre : BaseUnityPlugin {
		/// <summary>
		/// Serves as both the BepInEx plugin id and the Harmony instance id used at the end of
		/// Awake.
		/// </summary>
		public const string GUID = "renritix.coldre";
		public const string VERSAO = "0.5.0";

		public static ConfigEntry<bool> Ativo;
		public static ConfigEntry<bool> GuardarAoTrocar;
		public static ConfigEntry<bool> FerramentasTambem;
		/// <summary>
		/// Costas.Distribuir stops placing items after this many. The upper bound of 4 matches its
		/// four-entry item and slot arrays, so a larger value would not place more.
		/// </summary>
		public static ConfigEntry<int> Limite;
		public static ConfigEntry<bool> Encostar;
		public static ConfigEntry<float> Folga;
		public static ConfigEntry<float> FolgaCapa;
		public static ConfigEntry<bool> DoisToquesTrocam;
		public static ConfigEntry<float> Janela;
		/// <summary>
		/// The AcceptableValueList limits this entry to ModoGuardar or ModoTrocar, so other code
		/// only needs to compare against those two constants.
		/// </summary>
		public static ConfigEntry<string> Modo;
		public static ConfigEntry<float> SegurarParaAlternar;

		public const string ModoGuardar = "Guardar";
		public const string ModoTrocar = "Trocar";

		public static ManualLogSource Log;

		private void Awake() {
			Log = Logger;
			Ativo = Config.Bind("1 - Geral", "Ativo", true,
				"Liga ou desliga o mod.");
			GuardarAoTrocar = Config.Bind("2 - Costas", "Guardar ao trocar de arma", true,
				"A arma anterior vai para o corpo ao equipar outra.");
			FerramentasTambem = Config.Bind("2 - Costas", "Ferramentas também", true,
				"Martelo, enxada e cultivador também vão para o corpo.");
			Encostar = Config.Bind("2 - Costas", "Encostar nas costas", true,
				"Aproxima das costas o que vai nelas, sem atravessar o corpo nem a armadura.");
			FolgaCapa = Config.Bind("2 - Costas", "Folga da capa", 3f,
				new ConfigDescription(
					"Com capa, centímetros a mais que o jogo para o que vai nas costas ficar por fora dela.",
					new AcceptableValueRange<float>(0f, 15f)));
			Folga = Config.Bind("2 - Costas", "Folga das costas", 1.5f,
				new ConfigDescription("Centímetros entre o item e as costas.",
					new AcceptableValueRange<float>(0f, 8f)));
			Limite = Config.Bind("2 - Costas", "Itens no corpo", 4,
				new ConfigDescription("Quantos itens ficam à mostra no corpo.",
					new AcceptableValueRange<int>(1, 4)));
			DoisToquesTrocam = Config.Bind("3 - Botão de guardar", "Dois toques trocam de arma", true,
				"Dois toques no botão de guardar passam para a próxima arma do corpo.");
			Janela = Config.Bind("3 - Botão de guardar", "Tempo entre os dois toques", 0.3f,
				new ConfigDescription("Segundos entre os dois toques.",
					new AcceptableValueRange<float>(0.15f, 0.6f)));
			Modo = Config.Bind("3 - Botão de guardar", "Modo do botão", ModoGuardar,
				new ConfigDescription(
					"Guardar: um toque guarda e dois passam para a próxima arma. Trocar: um toque passa para a próxima e dois guardam.",
					new AcceptableValueList<string>(ModoGuardar, ModoTrocar)));
			SegurarParaAlternar = Config.Bind("3 - Botão de guardar", "Segurar para mudar o modo", 1f,
				new ConfigDescription(
					"Segundos segurando o botão de guardar para alternar o modo. 0 desliga.",
					new AcceptableValueRange<float>(0f, 3f)));

			// Patches every HarmonyPatch class in this assembly, such as DesenhoPatch on
			// VisEquipment.UpdateVisuals.
			new Harmony(GUID).PatchAll(typeof(Coldre).Assembly);
		}
	}
}
