/*
 * Runs an update check for the given desktop version, then polls the updater every three seconds
 * until it reports an update ready. At that point polling stops and the update is completed.
 */
using SmartBoardService.Guncelleme;
using System.Threading.Tasks;
using System.Timers;

namespace SmartBoardService
{
    class AppKontrol
    {
        const int KONTROL_ARALIGI_MS = 3000;

        /// <summary>
        /// Static and shared process-wide, so each new instance overwrites it and tests can set it
        /// directly.
        /// </summary>
        public static string AnaKlasor { get; set; }

        readonly string smartBoardDesktopSurum;
        readonly GuncelleyiciDesktop guncelleyici = new GuncelleyiciDesktop();
        readonly Timer timer = new Timer(KONTROL_ARALIGI_MS);

        public AppKontrol(string anaKlasor, string smartBoardDesktopSurum)
        {
            AnaKlasor = anaKlasor;
            this.smartBoardDesktopSurum = smartBoardDesktopSurum;
            timer.Elapsed += timer_Elapsed;
        }

        public async Task Baslat()
        {
            await guncelleyici.KontrolEt(smartBoardDesktopSurum);
            timer.Start();
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!guncelleyici.GuncellemeHazir()) return;
            // Stopping before completing keeps later ticks from calling completion again.
            timer.Stop();
            guncelleyici.GuncellemeyiTamamla();
        }
    }
}
