/*
 * Update-check payload: application type and current version, embedded as JSON in a request's
 * Data.
 */
using Newtonsoft.Json;

namespace SmartBoardService.Guncelleme.Dto
{
    public class GuncellemeKontrolTalepDto
    {
        [JsonProperty("a")]
        public byte UygulamaType { get; set; }
        [JsonProperty("b")]
        public string Surum { get; set; }
    }
}
