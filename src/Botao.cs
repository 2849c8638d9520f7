using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Coldre {
	// o botão de guardar do jogador local: um toque, dois toques e segurar
	[HarmonyPatch(typeof(Player), "Update")]
	static class BotaoPatch {
		private const string Botao = "Hide";
		private static float inicio, primeiroToque;
		private static bool alternou, esperando;

		/// <summary>
		/// Checks the body each frame, then reads the button before the game does and keeps the game
		/// from acting on it. With the mod off the game's own button stands.
		/// </summary>
		private static void Prefix(Player __instance) {
			if (!Maos.EhLocal(__instance)) return;
			Costas.Conferir(__instance);
			if (!Coldre.Ativo.Value) return;
			bool desceu = ZInput.GetButtonDown(Botao), segura = ZInput.GetButton(Botao), subiu = ZInput.GetButtonUp(Botao);
			ZInput.ResetButtonStatus(Botao);
			float agora = Time.time;
			if (desceu) {
				inicio = agora;
				alternou = false;
			}
			// segurar alterna o modo uma vez por aperto, e esse aperto não é toque
			float segurar = Coldre.SegurarParaAlternar.Value;
			if (segura && !alternou && segurar > 0f && agora - inicio >= segurar) {
				alternou = true;
				Coldre.Modo.Value = Coldre.Modo.Value == Coldre.ModoGuardar ? Coldre.ModoTrocar : Coldre.ModoGuardar;
				Coldre.Log.LogInfo(Coldre.Modo.Value);
			}
			// um toque sozinho age quando passa o tempo do segundo
			if (esperando && agora - primeiroToque > Coldre.Janela.Value) {
				esperando = false;
				Agir(__instance, false);
			}
			if (!subiu || alternou) return;
			if (!Coldre.DoisToquesTrocam.Value) Agir(__instance, false);
			else if (esperando) {
				esperando = false;
				Agir(__instance, true);
			} else {
				esperando = true;
				primeiroToque = agora;
			}
		}

		/// <summary>
		/// Guardar: one tap puts away and two go to the next weapon. Trocar: the other way round.
		/// </summary>
		private static void Agir(Player p, bool dois) {
			if (dois == (Coldre.Modo.Value == Coldre.ModoGuardar)) Proxima(p);
			else if (Maos.Direita(p) != null || Maos.Esquerda(p) != null) p.HideHandItems();
			else p.ShowHandItems();
			Coldre.Log.LogInfo(Costas.Descrever(p));
		}

		// a primeira arma do corpo vai para as mãos, e o que elas tinham vai para o fim da fila
		private static void Proxima(Player p) {
			var fila = Costas.Lista(p);
			if (fila.Count == 0) return;
			ItemDrop.ItemData dir = Maos.Direita(p), esq = Maos.Esquerda(p);
			p.EquipItem(fila[0]);
			Maos.AnimacaoDeSacar(p);
			Costas.Junta(fila, dir);
			Costas.Junta(fila, esq);
			Costas.Distribuir(p, fila);
		}
	}

	// ao guardar e ao equipar, o que já estava no corpo fica, atrás do que sai das mãos
	[HarmonyPatch]
	static class MaosPatch {
		private static IEnumerable<MethodBase> TargetMethods() {
			yield return AccessTools.Method(typeof(Humanoid), "HideHandItems");
			yield return AccessTools.Method(typeof(Humanoid), "EquipItem");
		}

		/// <summary>
		/// On EquipItem, what leaves the hands goes onto the body only with GuardarAoTrocar;
		/// otherwise it just goes back to the inventory.
		/// </summary>
		private static void Prefix(Humanoid __instance, MethodBase __originalMethod, out List<ItemDrop.ItemData> __state) {
			__state = null;
			if (!Maos.EhLocal(__instance) || !Coldre.Ativo.Value) return;
			__state = new List<ItemDrop.ItemData>();
			if (__originalMethod.Name == "HideHandItems" || Coldre.GuardarAoTrocar.Value) {
				__state.Add(Maos.Direita(__instance));
				__state.Add(Maos.Esquerda(__instance));
			}
			__state.AddRange(Costas.Lista(__instance));
		}

		private static void Postfix(Humanoid __instance, List<ItemDrop.ItemData> __state) {
			if (__state != null) Costas.Distribuir(__instance, __state);
		}
	}
}
