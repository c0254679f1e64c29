/*
 * Response envelope read from the update service: an integer result code under JSON key "m" and a
 * payload under "d" that is itself a JSON string.
 */
using Newtonsoft.Json;

namespace SmartBoardService.Guncelleme.Dto
{
    public class Cevap
    {
        //Başarısız
        public const int BASARISIZ = 0;
        //Başarılı
        public const int BASARILI = 1;
        //Hatalı
        public const int HATA = 2;
        //Yetkiniz yok
        public const int YETKINIZ_YOK = 3;
        //Oturum Açılmalı
        public const int OTURUM_ACILMADI = 4;
        //Kullanıcı bulunamadı
        public const int KULLANICI_BULUNAMADI = 5;

        /// <summary>
        /// The updater only goes on when this equals BASARILI (1).
        /// </summary>
        [JsonProperty("m")]
        public int MesajKod { get; set; }
        [JsonProperty("d")]
        public string Data { get; set; }
    }
}
