/*
 * Reads and writes private Humanoid fields through Harmony field references: the hand items, the
 * hidden back items, the animator and the equipment visual. PorNasCostas writes the two hidden
 * items and then has the game rebuild the visuals through its own SetupVisEquipment. Costas reads
 * the hidden items with CostasDir and CostasEsq and filters its candidates with
 * PodeIrParaAsCostas.
 */
using HarmonyLib;
using UnityEngine;

namespace Coldre {
	internal static class Maos {
		private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> direita =
			AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");
		private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> esquerda =
			AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");
		private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> costasDir =
			AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem");
		private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> costasEsq =
			AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem");
		private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> anim =
			AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");
		private static readonly AccessTools.FieldRef<Humanoid, VisEquipment> visual =
			AccessTools.FieldRefAccess<Humanoid, VisEquipment>("m_visEquipment");
		/// <summary>
		/// The lookup names the exact overload (VisEquipment, bool), so a method with a different
		/// signature would not be picked.
		/// </summary>
		private static readonly System.Reflection.MethodInfo montarVisual =
			AccessTools.Method(typeof(Humanoid), "SetupVisEquipment", new System.Type[] { typeof(VisEquipment), typeof(bool) });

		// refaz o visual do equipamento pelo caminho do próprio jogo
		public static void AtualizarVisual(Humanoid h) {
			montarVisual.Invoke(h, new object[] { visual(h), false });
		}

		public static ItemDrop.ItemData Direita(Humanoid h) { return direita(h); }
		public static ItemDrop.ItemData Esquerda(Humanoid h) { return esquerda(h); }
		public static ItemDrop.ItemData CostasDir(Humanoid h) { return costasDir(h); }
		public static ItemDrop.ItemData CostasEsq(Humanoid h) { return costasEsq(h); }

		/// <summary>
		/// Null in either argument clears that hidden slot. The visual rebuild must come after both
		/// writes so the game draws the new pair.
		/// </summary>
		public static void PorNasCostas(Humanoid h, ItemDrop.ItemData dir, ItemDrop.ItemData esq) {
			costasDir(h) = dir;
			costasEsq(h) = esq;
			AtualizarVisual(h);
		}

		public static void AnimacaoDeSacar(Humanoid h) {
			// o mesmo gesto do jogo ao sacar
			ZSyncAnimation a = anim(h);
			if (a != null) a.SetTrigger("equip_hip");
		}

		public static bool EhLocal(Humanoid h) {
			// Compares references with the local player, and a null h returns false.
			return h != null && h == Player.m_localPlayer;
		}

		/// <summary>
		/// Checks m_itemType only, not the attach override that Costas.Tipo uses, so an override
		/// never makes an item eligible. A torch counts, a consumable does not.
		/// </summary>
		public static bool EhItemDeMao(ItemDrop.ItemData item) {
			if (item == null || item.m_shared == null) return false;
			switch (item.m_shared.m_itemType) {
				case ItemDrop.ItemData.ItemType.OneHandedWeapon:
				case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
				case ItemDrop.ItemData.ItemType.Bow:
				case ItemDrop.ItemData.ItemType.Shield:
				case ItemDrop.ItemData.ItemType.Torch:
				case ItemDrop.ItemData.ItemType.Tool:
				case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The checks run in order: it must be a hand item, tools need the config option, it must
		/// be in the inventory, and it must not be held. Example: a sword in the right hand returns
		/// false, so Distribuir leaves it out.
		/// </summary>
		public static bool PodeIrParaAsCostas(Humanoid h, ItemDrop.ItemData item) {
			if (!EhItemDeMao(item)) return false;
			if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool && !Coldre.FerramentasTambem.Value) return false;
			if (!h.GetInventory().ContainsItem(item)) return false;
			if (item == direita(h) || item == esquerda(h)) return false;
			return true;
		}
	}
}
