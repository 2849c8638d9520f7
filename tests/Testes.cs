/*
 * Drives the mod end to end through Anfitriao: each test feeds lines such as dar, equipar, apertar
 * and esperar, then checks Costas.Descrever's Name@slot list and the items in hand. The plugin is
 * loaded once, with its config in a temp folder, and before each test every option is reset and a
 * fresh host is built. All tests share the plugin's static options and config file, so parallel
 * runs are turned off.
 */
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
		/// <summary>
		/// Gives three items and equips Machado, Espada and Escudo in that order; the first assert
		/// below shows this leaves only Machado@7 on the body.
		/// </summary>
		private const string EspadaEscudoMachado = "dar Espada OneHandedWeapon\ndar Escudo Shield\ndar Machado OneHandedWeapon\nequipar Machado\nequipar Espada\nequipar Escudo";
		/// <summary>
		/// Toque is one 0.1 s press followed by a 0.5 s wait, long enough to pass the second-tap
		/// window; DoisToques puts two presses before that wait.
		/// </summary>
		private const string Toque = "apertar 0.1\nesperar 0.5", DoisToques = "apertar 0.1\napertar 0.1\nesperar 0.5";
		private readonly Anfitriao a;

		static Testes() {
			Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "coldre-testes");
			Chainloader.LoadPlugin(typeof(Coldre));
		}

		public Testes() {
			// The options are ConfigEntry<T> with different T, so dynamic copies DefaultValue into
			// Value; without this, an option changed by one test would carry into the next.
			foreach (var f in typeof(Coldre).GetFields(BindingFlags.Public | BindingFlags.Static))
				if (f.GetValue(null) is ConfigEntryBase e) ((dynamic)e).Value = ((dynamic)e).DefaultValue;
			a = new Anfitriao();
		}

		// roda os comandos e diz o que ficou no corpo
		private string R(string comandos) {
			// Any non-empty reply from Executar fails the test at the command that produced it.
			foreach (string linha in comandos.Split('\n')) Assert.Equal("", a.Executar(linha));
			return Costas.Descrever(a.jogador);
		}

		/// <summary>
		/// Right item, then left; Trim yields "Espada" or "" rather than a stray space when a hand
		/// is empty.
		/// </summary>
		private string Maos() { return (a.jogador.GetRightItem() + " " + a.jogador.GetLeftItem()).Trim(); }

		[Fact]
		public void CarregaEMantemAsOpcoesNosLimites() {
			string arquivo = Coldre.Ativo.ConfigFile.ConfigFilePath;
			Assert.Equal(11, File.ReadAllLines(arquivo).Count(l => l.Contains(" = ")));
			// Out-of-range values are clamped on assignment: 9 becomes 4, 0.1 becomes 0.15, and an
			// unknown mode falls back to ModoGuardar, which is also the value written to the file.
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
			// Of the seven items only four get places; the bow, the atgeir and the axe stay off
			// the body.
			Assert.Equal("Montante@2,Martelo@4,Escudo@6,Espada@7", R("esperar 0"));
			string outro = Anfitriao.Ossos(a.outro);
			Assert.Equal(Anfitriao.Ossos(a.visual), outro);
			Assert.Contains("BackTwohandedMelee: Montante", outro);
			Assert.Contains("ColdreCinturaEsq: Espada", outro);

			// com 7 ocupada o machado vai para a 4, e volta para ela sozinho
			Coldre.Limite.Value = 2;
			Costas.Distribuir(a.jogador, new[] { a.Item("Espada"), a.Item("Machado"), a.Item("Arco") }.ToList());
			Assert.Equal("Machado@4,Espada@7", Costas.Descrever(a.jogador));
			Costas.Distribuir(a.jogador, new[] { a.Item("Machado") }.ToList());
			Assert.Equal("Machado@4", Costas.Descrever(a.jogador));
		}

		[Fact]
		public void EncostaNasCostasComArmaduraECapaENadaDesligado() {
			R("dar Escudo Shield\ndar Peitoral Chest\ndar Capa Shoulder\nequipar Escudo\n" + Toque);
			// a frente da caixa do item fica 2 cm adiante da posição
			System.Func<float> z = () => a.outro.m_backShield.GetChild(0).position.z;
			// The chest piece moves the expected front from -0.15 to -0.18, and the cape raises
			// the second term from 0.015 to 0.045; the last argument is the decimal precision.
			Assert.Equal(-0.15f - 0.015f - 0.02f, z(), 3);
			R("equipar Peitoral");
			Assert.Equal(-0.18f - 0.015f - 0.02f, z(), 3);
			R("equipar Capa");
			Assert.Equal(-0.18f - 0.045f - 0.02f, z(), 3);
			Coldre.Encostar.Value = false;
			R("esperar 0");
			Assert.Equal(-0.27f, z(), 3);
		}

		[Fact]
		public void GuardarMantemOCorpoESacarTrazOPar() {
			Assert.Equal("Machado@7", R(EspadaEscudoMachado));
			// One tap stores the whole hand (Espada@4, Escudo@6); the next tap draws both back.
			Assert.Equal("Espada@4,Escudo@6,Machado@7", R(Toque));
			Assert.Equal("Machado@7", R(Toque));
			Assert.Equal("Espada Escudo", Maos());
		}

		[Fact]
		public void ProximaArmaDaAVolta() {
			R("dar Espada OneHandedWeapon\ndar Machado OneHandedWeapon\ndar Martelo Tool\nequipar Martelo\nequipar Machado\nequipar Espada");
			// Double taps cycle Espada, Machado, Martelo and back to Espada, storing each weapon
			// that leaves the hand.
			R(DoisToques);
			Assert.Equal("Machado", Maos());
			R(DoisToques);
			Assert.Equal("Martelo", Maos());
			Assert.Equal("Martelo@4,Machado@7", R(DoisToques));
			Assert.Equal("Espada", Maos());
		}

		[Fact]
		public void UmToqueEsperaAJanelaDoSegundo() {
			R("dar Espada OneHandedWeapon\nequipar Espada\napertar 0.1\nesperar 0.2");
			Assert.Equal("Espada", Maos());
			// The single press acts only once the 0.4 s total has passed the window; with
			// DoisToquesTrocam off, the next press draws Espada at once.
			R("esperar 0.2");
			Assert.Equal("", Maos());
			Coldre.DoisToquesTrocam.Value = false;
			R("apertar 0.1");
			Assert.Equal("Espada", Maos());
		}

		[Fact]
		public void SegurarAlternaOModoUmaVez() {
			R("dar Espada OneHandedWeapon\ndar Machado OneHandedWeapon\nequipar Machado\nequipar Espada");
			var log = new StringWriter();
			// Console output is captured so the log line from holding for 2.5 s can be matched;
			// the mode flips once to Trocar and is saved, and a tap then swaps to Machado.
			System.Console.SetOut(log);
			R("apertar 2.5\nesperar 0.5");
			Assert.Equal("[Info   :Coldre] Trocar", log.ToString().Trim());
			Assert.Contains("Modo do botão = Trocar", File.ReadAllText(Coldre.Modo.ConfigFile.ConfigFilePath));
			R(Toque);
			Assert.Equal("Machado", Maos());
		}

		[Fact]
		public void GuardarAoTrocarLigadoEDesligado() {
			Assert.Equal("Martelo@4,Espada@7", R("dar Espada OneHandedWeapon\ndar Machado OneHandedWeapon\ndar Martelo Tool\nequipar Martelo\nequipar Espada\nequipar Machado"));
			Coldre.GuardarAoTrocar.Value = false;
			// With GuardarAoTrocar off, Machado is not stored when Martelo replaces it, so only
			// Espada@7 remains.
			Assert.Equal("Espada@7", R("equipar Martelo"));
		}

		[Fact]
		public void FerramentasSoComAOpcao() {
			Coldre.FerramentasTambem.Value = false;
			// With tools off, the hammer never goes on the body; once the option is on, the next
			// swap places it at 4.
			Assert.Equal("", R("dar Martelo Tool\ndar Espada OneHandedWeapon\nequipar Martelo\nequipar Espada"));
			Coldre.FerramentasTambem.Value = true;
			Assert.Equal("Martelo@4", R("equipar Martelo\nequipar Espada"));
		}

		[Fact]
		public void ItemLargadoSaiDoCorpoENovaPersonagemComecaDoZero() {
			Assert.Equal("Arco@3,Espada@4,Escudo@6,Machado@7", R("dar Arco Bow\nequipar Arco\n" + EspadaEscudoMachado + "\n" + Toque));
			// Dropping Machado removes it from the body and from the other client's bones, and a
			// new host's character starts with nothing on the body.
			Assert.Equal("Arco@3,Espada@4,Escudo@6", R("largar Machado\nesperar 0"));
			Assert.DoesNotContain("Machado", Anfitriao.Ossos(a.outro));
			var nova = new Anfitriao();
			nova.Executar("esperar 0");
			Assert.Equal("", Costas.Descrever(nova.jogador));
		}

		[Fact]
		public void DesligadoOsExtrasSaemEOBotaoEDoJogo() {
			R(EspadaEscudoMachado + "\n" + Toque);
			Coldre.Ativo.Value = false;
			R("esperar 0");
			Assert.DoesNotContain("Machado", Anfitriao.Ossos(a.outro));
			// o jogo saca ao apertar, sem esperar a janela do segundo toque
			R("apertar 0.05");
			Assert.Equal("Espada Escudo", Maos());
		}
	}
}
