/*
 * Payload of a successful check; a non-blank DosyaUrl starts the download.
 */
using Newtonsoft.Json;

namespace SmartBoardService.Guncelleme.Dto
{
    public class GuncellemeKontrolCevapDto
    {
        [JsonProperty("a")]
        public string DosyaUrl { get; set; }
        [JsonProperty("b")]
        public byte DosyaUrlType { get; set; }
    }
}
