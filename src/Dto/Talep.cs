/*
 * Request envelope posted to "/islem"; Sayfa and Islem pick the operation, and Data carries the
 * serialized payload.
 */
using Newtonsoft.Json;

namespace SmartBoardService.Guncelleme.Dto
{
    public class Talep
    {
        [JsonProperty("s")]
        public int Sayfa { get; set; }
        [JsonProperty("i")]
        public int Islem { get; set; }
        [JsonProperty("o")]
        public string Oturum { get; set; }
        [JsonProperty("d")]
        public string Data { get; set; }
    }
}
