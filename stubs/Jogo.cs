// Stand-in for the game: the characters, their hands and inventory, the items, the network view and
// its ZDO, the equipment view that draws what the ZDO holds, and the input. The patched methods are
// NoInlining so that Harmony never misses them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public static class StringExtensionMethods {
	/// <summary>The same number on every client and every run.</summary>
	public static int GetStableHashCode(this string s) {
		int h = 5381;
		foreach (char c in s) h = h * 33 + c;
		return h;
	}
}

public class ZDO {
	private readonly Dictionary<string, int> valores = new Dictionary<string, int>();
	public void Set(string name, int value) { valores[name] = value; }
	public int GetInt(string name, int defaultValue) {
		int v;
		return valores.TryGetValue(name, out v) ? v : defaultValue;
	}
}

/// <summary>One client's view of a networked object: it owns the ZDO or only reads it.</summary>
public class ZNetView {
	private readonly ZDO zdo;
	private readonly bool dono;
	public ZNetView(ZDO zdo, bool owner) { this.zdo = zdo; dono = owner; }
	public bool IsValid() { return zdo != null; }
	public bool IsOwner() { return dono; }
	public ZDO GetZDO() { return zdo; }
}

public class ZSyncAnimation {
	/// <summary>Animation is not drawn here.</summary>
	public void SetTrigger(string name) { }
}

public static class ZInput {
	private sealed class Estado { public bool segura, desceu, subiu; }
	private static readonly Dictionary<string, Estado> botoes = new Dictionary<string, Estado>();

	private static Estado De(string name) {
		Estado e;
		if (!botoes.TryGetValue(name, out e)) botoes[name] = e = new Estado();
		return e;
	}

	/// <summary>The host sets each button once a frame.</summary>
	public static void SetButton(string name, bool pressed) {
		Estado e = De(name);
		e.desceu = pressed && !e.segura;
		e.subiu = !pressed && e.segura;
		e.segura = pressed;
	}

	public static bool GetButtonDown(string name) { return De(name).desceu; }
	public static bool GetButton(string name) { return De(name).segura; }
	public static bool GetButtonUp(string name) { return De(name).subiu; }
	public static void ResetButtonStatus(string name) { De(name).desceu = De(name).subiu = false; }
}

public class ItemDrop {
	/// <summary>The game's item prefabs, by the hash of their name.</summary>
	public static readonly Dictionary<int, ItemData> m_prefabs = new Dictionary<int, ItemData>();

	public class ItemData {
		public enum ItemType { None, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Shield, Torch, Tool, Attach_Atgeir, Chest, Shoulder }
		public class SharedData { public ItemType m_itemType, m_attachOverride; }

		public SharedData m_shared = new SharedData();
		public GameObject m_dropPrefab;
		public int m_variant, m_quality = 1;

		public ItemData(string name, ItemType type, ItemType attachOverride = ItemType.None) {
			m_dropPrefab = new GameObject(name);
			m_shared.m_itemType = type;
			m_shared.m_attachOverride = attachOverride;
			m_prefabs[name.GetStableHashCode()] = this;
		}

		public override string ToString() { return m_dropPrefab.name; }
	}
}

public class Inventory {
	private readonly List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>();
	public void AddItem(ItemDrop.ItemData item) { itens.Add(item); }
	public void RemoveItem(ItemDrop.ItemData item) { itens.Remove(item); }
	public bool ContainsItem(ItemDrop.ItemData item) { return itens.Contains(item); }
	public List<ItemDrop.ItemData> GetAllItems() { return itens; }
}

public class Character : MonoBehaviour {
	protected ZNetView m_nview;
	protected ZSyncAnimation m_zanim = new ZSyncAnimation();
	public Character(ZNetView nview) { m_nview = nview; }
}

public class Humanoid : Character {
	private ItemDrop.ItemData m_rightItem, m_leftItem, m_hiddenRightItem, m_hiddenLeftItem, m_chestItem, m_shoulderItem;
	private readonly VisEquipment m_visEquipment;
	private readonly Inventory m_inventory = new Inventory();

	public Humanoid(ZNetView nview, VisEquipment visEquipment) : base(nview) { m_visEquipment = visEquipment; }

	public Inventory GetInventory() { return m_inventory; }
	public ItemDrop.ItemData GetRightItem() { return m_rightItem; }
	public ItemDrop.ItemData GetLeftItem() { return m_leftItem; }

	private static bool DuasMaos(ItemDrop.ItemData i) {
		var t = i?.m_shared.m_itemType;
		return t == ItemType.Bow || t == ItemType.TwoHandedWeapon || t == ItemType.TwoHandedWeaponLeft;
	}

	/// <summary>
	/// One-handed weapons, tools and torches go to the right hand, shields to the left; bows and
	/// two-handed weapons take both. A hand item clears the hidden pair.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool EquipItem(ItemDrop.ItemData item) {
		var t = item.m_shared.m_itemType;
		if (t == ItemType.Chest) {
			UnequipItem(m_chestItem);
			m_chestItem = item;
		} else if (t == ItemType.Shoulder) {
			UnequipItem(m_shoulderItem);
			m_shoulderItem = item;
		} else {
			bool esquerda = t == ItemType.Shield || t == ItemType.Bow || t == ItemType.TwoHandedWeaponLeft;
			if (DuasMaos(item) || !esquerda || DuasMaos(m_rightItem)) UnequipItem(m_rightItem);
			if (DuasMaos(item) || esquerda || DuasMaos(m_leftItem)) UnequipItem(m_leftItem);
			if (esquerda) m_leftItem = item;
			else m_rightItem = item;
			m_hiddenRightItem = m_hiddenLeftItem = null;
		}
		SetupVisEquipment(m_visEquipment, false);
		return true;
	}

	public void UnequipItem(ItemDrop.ItemData item) {
		if (item == null) return;
		if (m_rightItem == item) m_rightItem = null;
		if (m_leftItem == item) m_leftItem = null;
		if (m_chestItem == item) m_chestItem = null;
		if (m_shoulderItem == item) m_shoulderItem = null;
		SetupVisEquipment(m_visEquipment, false);
	}

	/// <summary>Takes the item out of the inventory, the hands and the hidden pair.</summary>
	public void DropItem(ItemDrop.ItemData item) {
		m_inventory.RemoveItem(item);
		if (m_hiddenRightItem == item) m_hiddenRightItem = null;
		if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
		UnequipItem(item);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void HideHandItems() {
		if (m_rightItem == null && m_leftItem == null) return;
		m_hiddenRightItem = m_rightItem;
		m_hiddenLeftItem = m_leftItem;
		m_rightItem = m_leftItem = null;
		m_zanim.SetTrigger("equip_hip");
		SetupVisEquipment(m_visEquipment, false);
	}

	public void ShowHandItems() {
		ItemDrop.ItemData dir = m_hiddenRightItem, esq = m_hiddenLeftItem;
		m_hiddenRightItem = m_hiddenLeftItem = null;
		if (dir != null) EquipItem(dir);
		if (esq != null) EquipItem(esq);
	}

	/// <summary>Hands the hidden pair, the chest armour and the cape to the view.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SetupVisEquipment(VisEquipment visEq, bool isRagdoll) {
		visEq.SetItems(m_hiddenRightItem, m_hiddenLeftItem, m_chestItem, m_shoulderItem);
	}
}

public class Player : Humanoid {
	public static Player m_localPlayer;

	public Player(ZNetView nview, VisEquipment visEquipment) : base(nview, visEquipment) { }

	/// <summary>The game's "Hide" button: full hands are put away, empty hands draw them back.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Update() {
		if (!ZInput.GetButtonDown("Hide")) return;
		if (GetRightItem() != null || GetLeftItem() != null) HideHandItems();
		else ShowHandItems();
	}
}

/// <summary>
/// Keeps the hidden hand pair, the chest armour and the cape in the ZDO and draws them from it, so
/// any client's view over the same ZDO draws the same.
/// </summary>
public class VisEquipment : MonoBehaviour {
	private static readonly string[] chaves = { "RightBackItem", "LeftBackItem", "ChestItem", "ShoulderItem" };

	private readonly ZNetView m_nview;
	private GameObject m_rightBackItemInstance, m_leftBackItemInstance, m_chestItemInstance, m_shoulderItemInstance;
	// o hash de cada instância já feita
	private readonly int[] feitos = new int[4];

	public readonly Renderer m_bodyModel;
	public Transform m_backMelee, m_backTwohandedMelee, m_backBow, m_backTool, m_backAtgeir, m_backShield;

	public VisEquipment(ZNetView nview) {
		m_nview = nview;
		m_bodyModel = Caixa(gameObject, new Vector3(0, 1.2f, 0), new Vector3(0.4f, 0.7f, 0.3f));
		var espinha = new GameObject("Spine").transform;
		espinha.SetParent(transform, false);
		espinha.localPosition = new Vector3(0, 1.3f, 0);
		m_backMelee = Osso(espinha, "BackMelee", 0, 0.1f, -0.25f);
		m_backTwohandedMelee = Osso(espinha, "BackTwohandedMelee", 0, 0.1f, -0.26f);
		m_backBow = Osso(espinha, "BackBow", 0, 0.1f, -0.27f);
		m_backTool = Osso(espinha, "BackTool", 0.2f, -0.35f, -0.2f);
		m_backAtgeir = Osso(espinha, "BackAtgeir", 0, 0.1f, -0.26f);
		m_backShield = Osso(espinha, "BackShield", 0, 0, -0.27f);
	}

	private static Transform Osso(Transform pai, string nome, float x, float y, float z) {
		var t = new GameObject(nome).transform;
		t.SetParent(pai, false);
		t.localPosition = new Vector3(x, y, z);
		return t;
	}

	private static Renderer Caixa(GameObject o, Vector3 centro, Vector3 tamanho) {
		var r = o.AddComponent<Renderer>();
		r.center = centro;
		r.size = tamanho;
		return r;
	}

	public void SetItems(params ItemDrop.ItemData[] itens) {
		ZDO z = m_nview.GetZDO();
		for (int i = 0; i < chaves.Length; i++) {
			z.Set(chaves[i], itens[i] == null ? 0 : itens[i].m_dropPrefab.name.GetStableHashCode());
			z.Set(chaves[i] + "Variant", itens[i] == null ? 0 : itens[i].m_variant);
			z.Set(chaves[i] + "Quality", itens[i] == null ? 0 : itens[i].m_quality);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UpdateVisuals() {
		m_rightBackItemInstance = Fazer(0, m_rightBackItemInstance);
		m_leftBackItemInstance = Fazer(1, m_leftBackItemInstance);
		m_chestItemInstance = Fazer(2, m_chestItemInstance);
		m_shoulderItemInstance = Fazer(3, m_shoulderItemInstance);
	}

	// refaz a instância quando o ZDO muda
	private GameObject Fazer(int i, GameObject antes) {
		ZDO z = m_nview.GetZDO();
		int hash = z.GetInt(chaves[i], 0);
		if (hash == feitos[i]) return antes;
		feitos[i] = hash;
		if (antes != null) Object.Destroy(antes);
		if (hash == 0) return null;
		Transform junta = i < 2 ? Osso(ItemDrop.m_prefabs[hash]) : transform;
		return AttachItem(hash, z.GetInt(chaves[i] + "Variant", 0), junta, false, i < 2, z.GetInt(chaves[i] + "Quality", 0));
	}

	// o osso das costas de cada tipo
	private Transform Osso(ItemDrop.ItemData item) {
		var s = item.m_shared;
		switch (s.m_attachOverride != ItemType.None ? s.m_attachOverride : s.m_itemType) {
			case ItemType.TwoHandedWeapon:
			case ItemType.TwoHandedWeaponLeft: return m_backTwohandedMelee;
			case ItemType.Bow: return m_backBow;
			case ItemType.Shield: return m_backShield;
			case ItemType.Attach_Atgeir: return m_backAtgeir;
			case ItemType.Tool:
			case ItemType.Torch: return m_backTool;
			default: return m_backMelee;
		}
	}

	/// <summary>
	/// A new instance of the item on the joint. Its art is a box: a thin one for what hangs on the
	/// back, one around the body for what is worn.
	/// </summary>
	private GameObject AttachItem(int hash, int variant, Transform joint, bool enableEquipEffects, bool backAttach, int quality) {
		var o = new GameObject(ItemDrop.m_prefabs[hash].m_dropPrefab.name);
		o.transform.SetParent(joint, false);
		if (backAttach) Caixa(o, new Vector3(0, 0, 0), new Vector3(0.1f, 0.5f, 0.04f));
		else Caixa(o, new Vector3(0, 1.25f, 0), new Vector3(0.46f, 0.6f, 0.36f));
		return o;
	}
}
