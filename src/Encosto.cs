using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Coldre {
	// encosta nas costas o que pende dos ossos delas, sem atravessar o corpo nem a armadura
	internal static class Encosto {
		private static readonly AccessTools.FieldRef<VisEquipment, GameObject> peito =
			AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_chestItemInstance");
		private static readonly AccessTools.FieldRef<VisEquipment, GameObject> capa =
			AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_shoulderItemInstance");

		/// <summary>
		/// The game's own local position of each item. Every call starts from it, so nothing adds
		/// up from frame to frame.
		/// </summary>
		private static readonly ConditionalWeakTable<Transform, StrongBox<Vector3>> doJogo =
			new ConditionalWeakTable<Transform, StrongBox<Vector3>>();

		/// <summary>
		/// Moves each item along the character's front–back axis until its renderers stand Folga cm
		/// (plus FolgaCapa with a cape) behind the back-most surface of the body and the chest
		/// armour. Off, the game's placement stands.
		/// </summary>
		public static void Conferir(VisEquipment v) {
			bool ligado = Coldre.Ativo.Value && Coldre.Encostar.Value;
			Vector3 frente = v.transform.forward;
			float costas = Borda(v.m_bodyModel.bounds, frente, -1);
			if (peito(v) != null)
				foreach (Renderer r in peito(v).transform.GetComponentsInChildren<Renderer>()) costas = Math.Min(costas, Borda(r.bounds, frente, -1));
			float alvo = (Coldre.Folga.Value + (capa(v) != null ? Coldre.FolgaCapa.Value : 0f)) / 100f;

			Transform dir = v.m_backTool;
			Transform esq = dir != null && dir.parent != null ? dir.parent.Find("ColdreCinturaEsq") : null;
			foreach (Transform osso in new[] { v.m_backMelee, v.m_backTwohandedMelee, v.m_backBow, dir, v.m_backAtgeir, v.m_backShield, esq }) {
				if (osso == null) continue;
				for (int i = 0; i < osso.childCount; i++) {
					Transform t = osso.GetChild(i);
					t.localPosition = doJogo.GetValue(t, x => new StrongBox<Vector3>(x.localPosition)).Value;
					if (!ligado) continue;
					float item = float.MinValue;
					foreach (Renderer r in t.GetComponentsInChildren<Renderer>()) item = Math.Max(item, Borda(r.bounds, frente, 1));
					if (item != float.MinValue) t.position += frente * (costas - alvo - item);
				}
			}
		}

		// onde a caixa acaba ao longo do eixo: lado 1 na frente, -1 atrás
		private static float Borda(Bounds b, Vector3 eixo, int lado) {
			Vector3 e = b.extents;
			return Vector3.Dot(b.center, eixo) + lado * (Math.Abs(eixo.x) * e.x + Math.Abs(eixo.y) * e.y + Math.Abs(eixo.z) * e.z);
		}
	}
}
