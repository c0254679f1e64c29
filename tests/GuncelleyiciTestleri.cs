/*
 * xUnit tests drive the desktop updater against a Python update-server stub, started once per test
 * class through a fixture, which serves version 2.0.0 and a folder holding a.txt and alt/b.txt.
 * Each test gets a fresh temporary main folder holding a.txt with old content, sets it as the
 * shared main folder and deletes the shared log file. The tests cover merging an _GUNCELLEME
 * folder into the main folder, a full download-and-apply run, removal of a pre-existing partial
 * folder, and no download for a current or empty version. Several assertions read the log text.
 */
using SmartBoardService.Guncelleme;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SmartBoardService.Tests
{
    // stubs/ altındaki güncelleme sunucusunu boş bir portta başlatır ve ayarı ona yöneltir.
    public class SunucuFixture : IDisposable
    {
        public const string SURUM = "2.0.0";
        readonly Process sunucu;

        public SunucuFixture()
        {
            var dosyaKlasoru = GeciciKlasor();
            Directory.CreateDirectory(Path.Combine(dosyaKlasoru, "alt"));
            File.WriteAllText(Path.Combine(dosyaKlasoru, "a.txt"), "yeni");
            File.WriteAllText(Path.Combine(dosyaKlasoru, "alt", "b.txt"), "alt");
            // Climbs four levels from the test output folder to reach stubs/.
            var stub = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/guncelleme_sunucusu.py");
            sunucu = Process.Start(new ProcessStartInfo("python3") { ArgumentList = { stub, "0", SURUM, dosyaKlasoru }, RedirectStandardOutput = true });
            // The stub prints its chosen port as the first stdout line. ReadLine blocks until
            // then, and the URL reaches the updater through an environment variable.
            Environment.SetEnvironmentVariable("SMARTBOARD_SERVIS_URL", $"127.0.0.1:{sunucu.StandardOutput.ReadLine()}/smartboard");
        }

        public static string GeciciKlasor()
        {
            var klasor = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(klasor);
            return klasor;
        }

        public void Dispose() => sunucu.Kill();
    }

    public class GuncelleyiciTestleri : IClassFixture<SunucuFixture>
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so every test gets its own random temp
        /// folder.
        /// </summary>
        readonly string anaKlasor = SunucuFixture.GeciciKlasor();
        readonly string logDosyasi = Path.Combine(AppContext.BaseDirectory, "log.txt");
        string GuncellemeKlasor => Path.Combine(anaKlasor, "_GUNCELLEME");

        public GuncelleyiciTestleri()
        {
            AppKontrol.AnaKlasor = anaKlasor;
            // Deleted so log assertions see only this test's output.
            File.Delete(logDosyasi);
            File.WriteAllText(Path.Combine(anaKlasor, "a.txt"), "eski");
        }

        string Oku(string dosya) => File.ReadAllText(Path.Combine(anaKlasor, dosya));
        string Log() => File.Exists(logDosyasi) ? File.ReadAllText(logDosyasi) : "";

        [Fact]
        public void GuncellemeyiTamamla_KlasoruAnaKlasoreKopyalayipSiler()
        {
            var guncelleyici = new GuncelleyiciDesktop();
            File.WriteAllText(Path.Combine(anaKlasor, "c.txt"), "kalsin");
            // No update folder exists yet, so nothing is ready.
            Assert.False(guncelleyici.GuncellemeHazir());

            Directory.CreateDirectory(Path.Combine(GuncellemeKlasor, "alt"));
            File.WriteAllText(Path.Combine(GuncellemeKlasor, "a.txt"), "yeni");
            File.WriteAllText(Path.Combine(GuncellemeKlasor, "alt", "b.txt"), "alt");
            Assert.True(guncelleyici.GuncellemeHazir());

            guncelleyici.GuncellemeyiTamamla();
            Assert.Equal("yeni", Oku("a.txt"));
            Assert.Equal("alt", Oku("alt/b.txt"));
            // c.txt is absent from the update folder, so its survival shows files are merged
            // rather than the folder replaced.
            Assert.Equal("kalsin", Oku("c.txt"));
            Assert.False(Directory.Exists(GuncellemeKlasor));
        }

        [Fact]
        public async Task Baslat_EskiSurumdeGuncellemeyiIndiripUygular()
        {
            await new AppKontrol(anaKlasor, "1.9.0").Baslat();
            // Polls up to 200 times at 100 ms, about 20 seconds, for the completion log line,
            // because the timer applies the update asynchronously.
            for (int i = 0; i < 200 && !Log().Contains("Güncelleme tamamlandı"); i++)
                await Task.Delay(100);

            Assert.Equal("yeni", Oku("a.txt"));
            Assert.Equal("alt", Oku("alt/b.txt"));
            Assert.False(Directory.Exists(GuncellemeKlasor));
            Assert.Contains("KontrolEt Güncelleme tespit edildi", Log());
            Assert.Contains("GuncellemeyiIndir Güncelleme dosyası açıldı", Log());
        }

        [Fact]
        public async Task KontrolEt_IndirmeHatasindaYarimKlasoruSilip_BayragiIndirir()
        {
            Directory.CreateDirectory(GuncellemeKlasor);
            File.WriteAllText(Path.Combine(GuncellemeKlasor, "a.txt"), "yarim");

            await new GuncelleyiciDesktop().KontrolEt("1.9.0");
            // The flag is static, so this waits on shared state, for at most 100 × 100 ms.
            for (int i = 0; i < 100 && GuncelleyiciDesktop.IsDosyalarIndiriliyor; i++)
                await Task.Delay(100);

            Assert.False(GuncelleyiciDesktop.IsDosyalarIndiriliyor);
            Assert.False(Directory.Exists(GuncellemeKlasor));
            // The half-written a.txt never reaches the main folder, which keeps its old content.
            Assert.Equal("eski", Oku("a.txt"));
        }

        [Fact]
        public async Task KontrolEt_SurumGuncelVeyaBossaIndirmez()
        {
            var guncelleyici = new GuncelleyiciDesktop();
            // An empty version and the server's own 2.0.0 must both leave no update folder behind.
            await guncelleyici.KontrolEt("");
            await guncelleyici.KontrolEt(SunucuFixture.SURUM);

            Assert.False(Directory.Exists(GuncellemeKlasor));
            Assert.Contains("Güncelleme bulunmuyor mevcut sürüm : " + SunucuFixture.SURUM, Log());
        }
    }
}
