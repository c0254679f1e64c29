/*
 * Asks a remote service whether a newer desktop build exists, then downloads and unpacks it into a
 * "_GUNCELLEME" staging folder under AppKontrol.AnaKlasor. Later, that folder is copied over the
 * main folder and deleted. KontrolEt first resolves the base address (https if a probe succeeds,
 * else http) and posts a versioned check. On a successful reply with a file URL, it starts
 * GuncellemeyiIndir. The download state lives in static flags that every instance shares.
 * GuncellemeHazir combines the in-progress flag with the staging folder's existence, and
 * GuncellemeyiTamamla is the step that applies the update.
 */
using SmartBoardService.Guncelleme.Dto;
using SmartBoardService.Helper;
using System;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Threading;

namespace SmartBoardService.Guncelleme
{
    class GuncelleyiciDesktop
    {
        const int SAYFA_GUNCELLEME = 6;
        const int ISLEM_KONTROL_ET = 1;
        const int UYGULAMA_SMART_BOARD_DESKTOP = 8;
        private static readonly string servisUrl = Environment.GetEnvironmentVariable("SMARTBOARD_SERVIS_URL") ?? "updates.service.example/smartboard";
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Stays empty until SetBaglantiNoktasi runs; only an https value stops later calls from
        /// probing again.
        /// </summary>
        static string _baglantiNoktasi = "";

        public static bool IsDosyalarIndiriliyor { get; private set; }
        public static bool IsDosyalarIndirildi { get; private set; }
        private static string GuncellemeKlasor { get => Path.Combine(AppKontrol.AnaKlasor, "_GUNCELLEME"); }

        public bool GuncellemeHazir()
        {
            // A folder that exists mid-download is incomplete, so the in-progress flag is checked
            // before the folder itself.
            if (IsDosyalarIndiriliyor) return false;
            if (!Directory.Exists(GuncellemeKlasor)) return false;
            LogHelper.Ekle("Guncelleyici -> GuncellemeHazir Güncelleme klasörü hazır");
            return true;
        }

        public void GuncellemeyiTamamla()
        {
            // Any exception from copying or deleting is logged, and the whole copy-then-delete
            // sequence restarts after 100 ms. After 10 failed attempts the method returns, and the
            // staging folder may still exist, partly copied.
            int deneme = 0;
            while (deneme < 10)
            {
                try
                {
                    KlasorKopyala(GuncellemeKlasor, AppKontrol.AnaKlasor);
                    LogHelper.Ekle("Guncelleyici -> GuncellemeDosyalariniAnaDizineYapistir Güncelleme klasörü kopyalandı");

                    // Deleting only after a complete copy keeps the staging files available for
                    // the next retry.
                    KlasorSil(GuncellemeKlasor);
                    LogHelper.Ekle("Guncelleyici -> GuncellemeDosyalariniSil Güncelleme klasörü silindi");

                    LogHelper.Ekle($"AppKontrol -> timer_Elapsed Güncelleme tamamlandı deneme{deneme}");
                    break;
                }
                catch (Exception ex)
                {
                    LogHelper.Ekle("AppKontrol->timer_Elapsed No:1 " + ex.ToString());
                }
                deneme++;
                Thread.Sleep(100);
            }
        }

        void KlasorKopyala(string kaynakKlasorYol, string hedefKlasorYol)
        {
            // Adds a trailing separator so file names can be appended by plain concatenation; an
            // empty target throws IndexOutOfRangeException here.
            if (hedefKlasorYol[hedefKlasorYol.Length - 1] != Path.DirectorySeparatorChar)
                hedefKlasorYol += Path.DirectorySeparatorChar;

            if (!Directory.Exists(hedefKlasorYol))
                Directory.CreateDirectory(hedefKlasorYol);

            foreach (var kaynakYol in Directory.GetFileSystemEntries(kaynakKlasorYol))
            {
                if (Directory.Exists(kaynakYol))
                {
                    // Each subfolder recurses into a folder of the same name, e.g.
                    // "_GUNCELLEME/lib" goes to "AnaKlasor/lib".
                    KlasorKopyala(kaynakYol, hedefKlasorYol + Path.GetFileName(kaynakYol));
                    continue;
                }

                string hedefDosyaYol = hedefKlasorYol + Path.GetFileName(kaynakYol);
                if (File.Exists(hedefDosyaYol))
                    File.Delete(hedefDosyaYol);

                File.Copy(kaynakYol, hedefDosyaYol, true);
            }
        }

        /// <summary>
        /// Deletes bottom-up: files first, then subfolders recursively, then the now-empty folder
        /// with non-recursive Directory.Delete.
        /// </summary>
        void KlasorSil(string klasorTamYolu)
        {
            if (!Directory.Exists(klasorTamYolu)) return;

            string[] dosyalar = Directory.GetFiles(klasorTamYolu);
            string[] klasorler = Directory.GetDirectories(klasorTamYolu);

            foreach (var dosya in dosyalar)
            {
                // Clears attributes such as read-only, which would make File.Delete fail.
                File.SetAttributes(dosya, FileAttributes.Normal);
                File.Delete(dosya);
            }

            foreach (var klasor in klasorler)
                KlasorSil(klasor);

            Directory.Delete(klasorTamYolu, false);
        }

        public async Task KontrolEt(string smartBoardDesktopSurum)
        {
            try
            {
                // A blank version skips the check with no network call.
                if (string.IsNullOrWhiteSpace(smartBoardDesktopSurum)) return;
                // Must complete before the post so _baglantiNoktasi holds a scheme and host.
                await SetBaglantiNoktasi();
                var dto = new GuncellemeKontrolTalepDto();
                dto.Surum = smartBoardDesktopSurum;
                dto.UygulamaType = UYGULAMA_SMART_BOARD_DESKTOP;
                // The payload is serialized twice: the DTO becomes a JSON string in Data, then the
                // whole envelope is serialized.
                var talep = new Talep()
                {
                    Sayfa = SAYFA_GUNCELLEME,
                    Islem = ISLEM_KONTROL_ET,
                    Data = JsonConvert.SerializeObject(dto),
                };
                StringContent httpContent = new StringContent(JsonConvert.SerializeObject(talep), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(_baglantiNoktasi + "/islem", httpContent);
                // The body is parsed whatever the HTTP status. An empty body yields null and ends
                // at the "no update" log; malformed JSON throws into the catch.
                var jsonString = await response.Content.ReadAsStringAsync();
                var cevap = JsonConvert.DeserializeObject<Cevap>(jsonString);
                if (cevap != null && cevap.MesajKod == Cevap.BASARILI && cevap.Data != null)
                {
                    var cevapDto = JsonConvert.DeserializeObject<GuncellemeKontrolCevapDto>(cevap.Data);
                    if (cevapDto != null)
                    {
                        if (!string.IsNullOrWhiteSpace(cevapDto.DosyaUrl))
                        {
                            LogHelper.Ekle("Guncelleyici -> KontrolEt Güncelleme tespit edildi");
                            // GuncellemeyiIndir is not awaited, so KontrolEt returns while the
                            // download continues; the static flags show when it ends.
                            GuncellemeyiIndir(cevapDto);
                            return;
                        }
                    }
                }
                // Reached for every outcome except a detected update.
                LogHelper.Ekle("Guncelleyici -> KontrolEt Güncelleme bulunmuyor mevcut sürüm : " + smartBoardDesktopSurum);
            }
            catch (Exception ex)
            {
                LogHelper.Ekle("Guncelleyici -> KontrolEt " + ex.ToString());
            }
        }

        private async Task SetBaglantiNoktasi()
        {
            // Any non-null response from GetStringAsync means the call succeeded, because it
            // throws on non-success statuses.
            if (_baglantiNoktasi.StartsWith("https://")) return;
            try
            {
                var response = await client.GetStringAsync("https://" + servisUrl + "/get");
                if (response != null)
                {
                    _baglantiNoktasi = "https://" + servisUrl;
                    return;
                }
            }
            catch
            {
            }
            // Any failure or non-response selects http, and because only https is cached, the next
            // call probes https again.
            _baglantiNoktasi = "http://" + servisUrl;
        }

        private async Task GuncellemeyiIndir(GuncellemeKontrolCevapDto cevapDto)
        {
            try
            {
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir Güncelleme indiriliyor");
                if (!Directory.Exists(GuncellemeKlasor))
                    Directory.CreateDirectory(GuncellemeKlasor);
                // Keeps GuncellemeHazir false while the folder exists but its contents are
                // incomplete.
                IsDosyalarIndiriliyor = true;
                // The archive sits inside the staging folder itself, so it is deleted after
                // extraction rather than copied over the main folder.
                var zipliYol = Path.Combine(GuncellemeKlasor, "guncelleme.zip");
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir Güncelleme klasörü oluşturuldu");

                using var stream = await client.GetStreamAsync(cevapDto.DosyaUrl);
                using var fs = new FileStream(zipliYol, FileMode.Create);
                await stream.CopyToAsync(fs);
                // Closed before extraction so ZipFile can open the file.
                fs.Close();
                fs.Dispose();
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir Güncelleme dosyası indirildi");

                // Throws if an extracted file already exists, e.g. leftovers from an earlier
                // staging folder; the catch then removes the whole folder.
                ZipFile.ExtractToDirectory(zipliYol, GuncellemeKlasor);
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir Güncelleme dosyası açıldı");

                File.Delete(zipliYol);
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir Güncelleme dosyası silindi");
                IsDosyalarIndiriliyor = false;
                IsDosyalarIndirildi = true;
            }
            catch (Exception ex)
            {
                LogHelper.Ekle("Guncelleyici -> GuncellemeyiIndir " + ex.ToString());
                // Removing the partial folder on any failure keeps GuncellemeHazir from reporting
                // it as ready.
                KlasorSil(GuncellemeKlasor);
                IsDosyalarIndiriliyor = false;
            }
        }
    }
}
