using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Exemplo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Coldre.Testes {
	// cada teste joga pelo anfitrião, com o mod carregado uma vez e as opções no padrão
	public class Testes {
		private const string EspadaEscudoMachado = "dar Espada OneHandedWeapon\ndar Escudo Shield\ndar Machado OneHandedWeapon\nequipar Machado\nequipar Espada\nequipar Escudo";
		private const string Toque = "apertar 0.1\nesperar 0.5", DoisToques = "apertar 0.1\napertar 0.1\nesperar 0.5";
		private readonly Anfitriao a;

		static Testes() {
			Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "coldre-testes");
			Chainloader.LoadPlugin(typeof(Coldre));
		}

		public Testes() {
			foreach (var f in typeof(Coldre).GetFields(BindingFlags.Public | BindingFlags.Static))
				if (f.GetValue(null) is ConfigEntryBase e) ((dynamic)e).Value = ((dynamic)e).DefaultValue;
			a = new Anfitriao();
		}

		// roda os comandos e diz o que ficou no corpo
		private string R(string comandos) {
			foreach (string linha in comandos.Split('\n')) Assert.Equal("", a.Executar(linha));
			return Costas.Descrever(a.jogador);
		}

		private string Maos() { return (a.jogador.GetRightItem() + " " + a.jogador.GetLeftItem()).Trim(); }
		private ItemDrop.ItemData Item(string nome) { return a.jogador.GetInventory().GetAllItems().First(i => i.ToString() == nome); }

		[Fact]
		public void CarregaEMantemAsOpcoesNosLimites() {
			string arquivo = Coldre.Ativo.ConfigFile.ConfigFilePath;
			Assert.Equal(11, File.ReadAllLines(arquivo).Count(l => l.Contains(" = ")));
			Coldre.Limite.Value = 9;
			Coldre.Janela.Value = 0.1f;
			Coldre.Modo.Value = "Outro";
			Assert.Equal(4, Coldre.Limite.Value);
			Assert.Equal(0.15f, Coldre.Janela.Value);
			Assert.Equal(Coldre.ModoGuardar, Coldre.Modo.Value);
			Assert.Contains("Itens no corpo = 4", File.ReadAllText(arquivo));
		}

		[Fact]
		public void EscolheOsLugaresEOOutroClienteVeOsMesmos() {
			R("dar Montante TwoHandedWeapon\ndar Arco Bow\ndar Atgeir TwoHandedWeapon Attach_Atgeir\ndar Martelo Tool\ndar Espada OneHandedWeapon\ndar Machado OneHandedWeapon\ndar Escudo Shield");
			Costas.Distribuir(a.jogador, a.jogador.GetInventory().GetAllItems());
			Assert.Equal("Montante@2,Martelo@4,Escudo@6,Espada@7", R("esperar 0"));
			string outro = Anfitriao.Ossos(a.outro);
			Assert.Equal(Anfitriao.Ossos(a.visual), outro);
			Assert.Contains("BackTwohandedMelee: Montante", outro);
			Assert.Contains("ColdreCinturaEsq: Espada", outro);

			// com 7 ocupada o machado vai para a 4, e volta para ela sozinho
			Coldre.Limite.Value = 2;
			Costas.Distribuir(a.jogador, new[] { Item("Espada"), Item("Machado"), Item("Arco") }.ToList());
			Assert.Equal("Machado@4,Espada@7", Costas.Descrever(a.jogador));
			Costas.Distribuir(a.jogador, new[] { Item("Machado") }.ToList());
			Assert.Equal("Machado@4", Costas.Descrever(a.jogador));
		}

		[Fact]
		public void EncostaNasCostasComArmaduraECapaENadaDesligado() {
			R("dar Escudo Shield\ndar Peitoral Chest\ndar Capa Shoulder\nequipar Escudo\n" + Toque);
			// a frente da caixa do item fica 2 cm adiante da posição
			System.Func<float> z = () => a.outro.m_backShield.GetChild(0).position.z;
			Assert.Equal(-0.15f - 0.015f - 0.02f, z(), 3);
			R("equipar Peitoral");
			Assert.Equal(-0.18f - 0.015f - 0.02f, z(), 3);
			R("equipar Capa");
			Assert.Equal(-0.18f - 0.045f - 0.02f, z(), 3);
			Coldre.Encostar.Value = false;
			R("esperar 0");
			Assert.Equal(-0.27f, z(), 3);
		}
	}
}
