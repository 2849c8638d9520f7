using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Coldre {
	// tudo que é guardado no corpo, e em que osso cada item fica
	//
	// 1 costas          m_backMelee
	// 2 duas mãos       m_backTwohandedMelee   arma de duas mãos
	// 3 arco            m_backBow              arco
	// 4 cintura DIREITA m_backTool             ferramenta; o resto, se a esquerda estiver ocupada
	// 5 atgeir          m_backAtgeir           atgeir
	// 6 escudo          m_backShield           escudo
	// 7 cintura ESQUERDA espelho de m_backTool o resto; ferramenta, se a direita estiver ocupada
	//
	// arco, atgeir e arma de duas mãos não vão juntos
	internal static class Costas {
		/// <summary>
		/// These numbers go into the ZDO and are read by every client that draws the character, so
		/// both sides must agree on them. 0 always means "no slot".
		/// </summary>
		public const int Melee = 1, Duas = 2, Arco = 3, CinturaDir = 4, Atgeir = 5,
			Escudo = 6, CinturaEsq = 7;

		// lugares e itens extras publicados no ZDO da personagem, lidos por quem a desenha
		public const string ChaveDir = "coldre_p_r";
		public const string ChaveEsq = "coldre_p_l";
		/// <summary>
		/// Index i of each of these arrays describes Extras[i].
		/// </summary>
		public static readonly string[] ChaveHash = { "coldre_x1", "coldre_x2" };
		public static readonly string[] ChaveVariante = { "coldre_x1_v", "coldre_x2_v" };
		public static readonly string[] ChaveQualidade = { "coldre_x1_q", "coldre_x2_q" };
		public static readonly string[] ChaveLugar = { "coldre_x1_p", "coldre_x2_p" };

		private static readonly AccessTools.FieldRef<Character, ZNetView> vista =
			AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");

		// até 2 itens guardados além do principal
		public static readonly ItemDrop.ItemData[] Extras = new ItemDrop.ItemData[2];
		/// <summary>
		/// lugares[j] is the slot of item j. 0 and 1 are the hidden right and left items, and 2 and
		/// 3 are Extras[0] and Extras[1].
		/// </summary>
		private static int[] lugares = new int[4];

		// o lugar em que cada item estava, guardado junto do próprio item
		private sealed class Lembrado { public int lugar; }
		/// <summary>
		/// A weak table, so an item that leaves the game drops its remembered slot without being
		/// kept alive here.
		/// </summary>
		private static readonly ConditionalWeakTable<ItemDrop.ItemData, Lembrado> lembrados =
			new ConditionalWeakTable<ItemDrop.ItemData, Lembrado>();

		/// <summary>
		/// The player that the static state above belongs to.
		/// </summary>
		private static Player dono;

		/// <summary>
		/// Order is hidden right, hidden left, then extras. Nulls and repeats are skipped.
		/// </summary>
		public static List<ItemDrop.ItemData> Lista(Humanoid h) {
			var l = new List<ItemDrop.ItemData>();
			Junta(l, Maos.CostasDir(h));
			Junta(l, Maos.CostasEsq(h));
			Junta(l, Extras[0]);
			Junta(l, Extras[1]);
			return l;
		}

		public static void Junta(List<ItemDrop.ItemData> l, ItemDrop.ItemData item) {
			if (item != null && !l.Contains(item)) l.Add(item);
		}

		// o jogo, em TryAttachItem: o item pode anexar por outro tipo (attachOverride)
		private static ItemDrop.ItemData.ItemType Tipo(ItemDrop.ItemData item) {
			var s = item.m_shared;
			return s.m_attachOverride != ItemDrop.ItemData.ItemType.None ? s.m_attachOverride : s.m_itemType;
		}

		private static bool EhArco(ItemDrop.ItemData i) {
			return Tipo(i) == ItemDrop.ItemData.ItemType.Bow;
		}

		/// <summary>
		/// Bow, atgeir and two-handed shut each other out. A tool tries the right hip first,
		/// anything else the left, and 0 means no slot fits.
		/// </summary>
		private static int Lugar(ItemDrop.ItemData i, bool temArco, List<int> usados) {
			switch (Tipo(i)) {
				case ItemDrop.ItemData.ItemType.Bow: return !usados.Contains(Duas) && !usados.Contains(Atgeir) ? Livre(usados, Arco) : 0;
				case ItemDrop.ItemData.ItemType.Shield: return Livre(usados, Escudo);
				case ItemDrop.ItemData.ItemType.Attach_Atgeir: return !usados.Contains(Arco) && !usados.Contains(Duas) ? Livre(usados, Atgeir) : 0;
				case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
				case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return !usados.Contains(Arco) && !usados.Contains(Atgeir) ? Livre(usados, Duas) : 0;
				case ItemDrop.ItemData.ItemType.Tool: return Livre(usados, CinturaDir, CinturaEsq);
				default: return Livre(usados, CinturaEsq, CinturaDir);
			}
		}

		private static int Lembrar(ItemDrop.ItemData i) {
			Lembrado l;
			return i != null && lembrados.TryGetValue(i, out l) ? l.lugar : 0;
		}

		private static void Lembrar(ItemDrop.ItemData i, int l) {
			if (i != null && l != 0) lembrados.GetOrCreateValue(i).lugar = l;
		}

		/// <summary>
		/// This only checks that the slot fits the type. The exclusion between bow, atgeir and
		/// two-handed was already applied when the items were picked.
		/// </summary>
		private static bool Serve(ItemDrop.ItemData i, int l, bool temArco, List<int> usados) {
			switch (Tipo(i)) {
				case ItemDrop.ItemData.ItemType.Bow: return l == Arco;
				case ItemDrop.ItemData.ItemType.Shield: return l == Escudo;
				case ItemDrop.ItemData.ItemType.Attach_Atgeir: return l == Atgeir;
				case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
				case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return l == Duas;
				default: return l == CinturaEsq || l == CinturaDir;
			}
		}

		/// <summary>
		/// Returns the first option not yet taken, or 0.
		/// </summary>
		private static int Livre(List<int> usados, params int[] opcoes) {
			foreach (int o in opcoes) if (!usados.Contains(o)) return o;
			return 0;
		}

		/// <summary>
		/// First pass: picks up to Limite items in order. With Limite 2 and [sword, axe, bow],
		/// sword gets 7, axe gets 4, and bow is left out.
		/// </summary>
		public static void Distribuir(Humanoid h, List<ItemDrop.ItemData> ordem) {
			var lista = new List<ItemDrop.ItemData>();
			foreach (var item in ordem) {
				if (Maos.PodeIrParaAsCostas(h, item)) Junta(lista, item);
			}

			bool temArco = false;
			foreach (var i in lista) if (EhArco(i)) temArco = true;

			// Index 0 and 1 become the hidden right and left items, and 2 and 3 become the extras.
			var itens = new ItemDrop.ItemData[4];
			var novosLugares = new int[4];
			var usados = new List<int>();
			int n = 0;
			foreach (var i in lista) {
				if (n >= Coldre.Limite.Value) break;
				int l = Lugar(i, temArco, usados);
				if (l == 0) continue;
				usados.Add(l);
				itens[n] = i;
				novosLugares[n] = l;
				n++;
			}

			// um item volta para o osso em que ele já estava, se ainda couber
			usados.Clear();
			var voltou = new bool[4];
			for (int j = 0; j < n; j++) {
				int antes = Lembrar(itens[j]);
				if (antes != 0 && !usados.Contains(antes) && Serve(itens[j], antes, temArco, usados)) {
					novosLugares[j] = antes;
					usados.Add(antes);
					voltou[j] = true;
				}
			}
			// Items without a remembered slot take what is still free.
			for (int j = 0; j < n; j++) {
				if (voltou[j]) continue;
				int l = Lugar(itens[j], temArco, usados);
				if (l != 0) {
					novosLugares[j] = l;
					usados.Add(l);
				}
			}

			for (int j = 0; j < n; j++) Lembrar(itens[j], novosLugares[j]);

			// Nothing is written when items and slots are unchanged, since PorNasCostas rebuilds
			// the whole visual.
			bool mudou = itens[0] != Maos.CostasDir(h) || itens[1] != Maos.CostasEsq(h) ||
				itens[2] != Extras[0] || itens[3] != Extras[1];
			for (int j = 0; j < 4; j++) if (novosLugares[j] != lugares[j]) mudou = true;
			if (!mudou) return;

			Extras[0] = itens[2];
			Extras[1] = itens[3];
			// novosLugares is made on every call, so nothing else shares this array.
			lugares = novosLugares;
			Maos.PorNasCostas(h, itens[0], itens[1]);
			Publicar(h);
		}

		// o que está à mostra e em que lugar, na ordem dos lugares
		public static string Descrever(Humanoid h) {
			var l = new List<string>();
			var itens = new ItemDrop.ItemData[] { Maos.CostasDir(h), Maos.CostasEsq(h), Extras[0], Extras[1] };
			for (int lugar = Melee; lugar <= CinturaEsq; lugar++)
				for (int j = 0; j < 4; j++)
					if (itens[j] != null && lugares[j] == lugar) l.Add((itens[j].m_dropPrefab != null ? itens[j].m_dropPrefab.name : "?") + "@" + lugar);
			return string.Join(",", l.ToArray());
		}

		/// <summary>
		/// Only the owner of the view writes. The hidden hand items are drawn by the game, so only
		/// their slot is sent. The extras need hash, variant and quality so each client can build
		/// them.
		/// </summary>
		private static void Publicar(Humanoid h) {
			var v = vista(h);
			if (v == null || !v.IsValid() || !v.IsOwner()) return;
			ZDO z = v.GetZDO();
			z.Set(ChaveDir, lugares[0]);
			z.Set(ChaveEsq, lugares[1]);
			for (int i = 0; i < 2; i++) {
				ItemDrop.ItemData a = Extras[i];
				bool temA = a != null && a.m_dropPrefab != null;
				// A hash of 0 marks an empty extra, and the drawing side skips it.
				z.Set(ChaveHash[i], temA ? a.m_dropPrefab.name.GetStableHashCode() : 0);
				z.Set(ChaveVariante[i], temA ? a.m_variant : 0);
				z.Set(ChaveQualidade[i], temA ? a.m_quality : 0);
				z.Set(ChaveLugar[i], temA ? lugares[2 + i] : 0);
			}
		}

		public static void Limpar(Humanoid h) {
			Extras[0] = null;
			Extras[1] = null;
			lugares = new int[4];
			if (h != null) Publicar(h);
		}

		// outra personagem começa do zero; com o mod desligado, os extras saem;
		// se o que está no corpo não bate com os lugares, tudo é distribuído de novo
		public static void Conferir(Player p) {
			if (dono != p) {
				dono = p;
				Limpar(p);
				return;
			}
			if (!Coldre.Ativo.Value) {
				if (Extras[0] != null || Extras[1] != null) Limpar(p);
				return;
			}
			var dir = Maos.CostasDir(p);
			var esq = Maos.CostasEsq(p);
			bool diverge = (dir == null) != (lugares[0] == 0) || (esq == null) != (lugares[1] == 0);
			foreach (var e in Extras) if (e != null && !Maos.PodeIrParaAsCostas(p, e)) diverge = true;
			if (diverge) Distribuir(p, Lista(p));
		}
	}

	// desenha, em qualquer personagem, o que o ZDO diz que vai em cada lugar,
	// pelo mesmo anexo do jogo
	[HarmonyPatch(typeof(VisEquipment), "UpdateVisuals")]
	static class DesenhoPatch {
		/// <summary>
		/// What was last drawn for one VisEquipment, so parts are only rebuilt when the ZDO
		/// changes.
		/// </summary>
		private sealed class Desenho {
			public readonly GameObject[] obj = new GameObject[2];
			public readonly int[] hash = new int[2];
			public readonly int[] variante = new int[2];
			public readonly int[] qualidade = new int[2];
			public readonly int[] lugar = new int[2];
			public GameObject dir, esq;
			public int lugarDir, lugarEsq;
			public Transform cinturaEsq, paiDir, paiEsq;
		}
		// o que cada VisEquipment já desenhou
		private static readonly ConditionalWeakTable<VisEquipment, Desenho> desenhos =
			new ConditionalWeakTable<VisEquipment, Desenho>();

		private static readonly AccessTools.FieldRef<VisEquipment, ZNetView> vista =
			AccessTools.FieldRefAccess<VisEquipment, ZNetView>("m_nview");
		private static readonly AccessTools.FieldRef<VisEquipment, GameObject> instDir =
			AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightBackItemInstance");
		private static readonly AccessTools.FieldRef<VisEquipment, GameObject> instEsq =
			AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_leftBackItemInstance");
		private static readonly System.Reflection.MethodInfo anexar =
			AccessTools.Method(typeof(VisEquipment), "AttachItem");
		private static readonly System.Reflection.MethodInfo lod =
			AccessTools.Method(typeof(VisEquipment), "UpdateLodgroup");

		/// <summary>
		/// The finally block runs Encosto.Conferir even when drawing throws.
		/// </summary>
		private static void Postfix(VisEquipment __instance) {
			// as armas na cintura de qualquer um
			var v = vista(__instance);
			if (v == null || !v.IsValid()) return;
			try { Desenhar(__instance, v); }
			finally { Encosto.Conferir(__instance); }
		}

		private static void Desenhar(VisEquipment vis, ZNetView v) {
			ZDO z = v.GetZDO();
			Desenho d;
			if (!desenhos.TryGetValue(vis, out d)) {
				// Extras only exist once both hidden slots are filled, so two zero keys mean there
				// is nothing to draw and no cache entry is made.
				if (z.GetInt(Costas.ChaveDir, 0) == 0 && z.GetInt(Costas.ChaveEsq, 0) == 0) return;
				d = new Desenho();
				desenhos.Add(vis, d);
			}

			Mover(vis, d, instDir(vis), z.GetInt(Costas.ChaveDir, 0), ref d.dir, ref d.lugarDir, ref d.paiDir);
			Mover(vis, d, instEsq(vis), z.GetInt(Costas.ChaveEsq, 0), ref d.esq, ref d.lugarEsq, ref d.paiEsq);

			bool mudou = false;
			for (int i = 0; i < 2; i++) {
				int hash = z.GetInt(Costas.ChaveHash[i], 0);
				int variante = z.GetInt(Costas.ChaveVariante[i], 0);
				int qualidade = z.GetInt(Costas.ChaveQualidade[i], 0);
				int lugar = z.GetInt(Costas.ChaveLugar[i], 0);
				if (d.hash[i] == hash && d.variante[i] == variante && d.qualidade[i] == qualidade && d.lugar[i] == lugar) continue;
				mudou = true;
				if (d.obj[i] != null) Object.Destroy(d.obj[i]);
				d.obj[i] = null;
				d.hash[i] = hash;
				d.variante[i] = variante;
				d.qualidade[i] = qualidade;
				d.lugar[i] = lugar;
				if (hash == 0) continue;
				Transform osso = Junta(vis, d, lugar);
				// Arguments go by reflection, so their order must match AttachItem's parameters.
				if (osso != null) d.obj[i] = (GameObject)anexar.Invoke(vis, new object[] { hash, variante, osso, false, true, qualidade });
			}
			// The LOD group is refreshed only when objects were replaced.
			if (mudou && lod != null) lod.Invoke(vis, null);
		}

		/// <summary>
		/// Moves the game's own instance onto the slot bone. When the game builds a new instance,
		/// obj differs and the move happens again. With slot 0 it goes back to the game's bone.
		/// </summary>
		private static void Mover(VisEquipment v, Desenho d, GameObject obj, int lugar, ref GameObject ultimo, ref int ultimoLugar, ref Transform pai) {
			if (obj == ultimo && lugar == ultimoLugar) return;
			// o osso em que o jogo pôs a instância nova
			if (obj != ultimo) pai = obj != null ? obj.transform.parent : null;
			ultimo = obj;
			ultimoLugar = lugar;
			if (obj == null) return;
			Transform osso = lugar == 0 ? pai : Junta(v, d, lugar);
			if (osso != null) obj.transform.SetParent(osso, false);
		}

		// o osso de cada lugar
		private static Transform Junta(VisEquipment v, Desenho d, int lugar) {
			switch (lugar) {
				case Costas.Melee: return v.m_backMelee;
				case Costas.Duas: return v.m_backTwohandedMelee;
				case Costas.Arco: return v.m_backBow;
				case Costas.CinturaDir: return v.m_backTool;
				case Costas.Atgeir: return v.m_backAtgeir;
				case Costas.Escudo: return v.m_backShield;
				case Costas.CinturaEsq: return CinturaEsq(v, d);
				default: return null;
			}
		}

		/// <summary>
		/// Mirror of m_backTool across its parent's X axis. Position (0.2, 0.1, -0.1) becomes
		/// (-0.2, 0.1, -0.1), and rotation y and z change sign. It is built once per Desenho.
		/// </summary>
		private static Transform CinturaEsq(VisEquipment v, Desenho d) {
			if (d.cinturaEsq != null) return d.cinturaEsq;
			Transform dir = v.m_backTool;
			if (dir == null) return null;
			var o = new GameObject("ColdreCinturaEsq");
			o.transform.SetParent(dir.parent, false);
			Vector3 p = dir.localPosition;
			Quaternion r = dir.localRotation;
			o.transform.localPosition = new Vector3(-p.x, p.y, p.z);
			o.transform.localRotation = new Quaternion(r.x, -r.y, -r.z, r.w);
			o.transform.localScale = dir.localScale;
			d.cinturaEsq = o.transform;
			return d.cinturaEsq;
		}
	}
}
