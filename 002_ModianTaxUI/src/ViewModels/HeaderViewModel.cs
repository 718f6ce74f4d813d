using System;

namespace Modian.Tax.UI.ViewModels
{
    public class HeaderViewModel
    {
        public string invoice { get; set; }
        public DateTime? indatim { get; set; }
        public DateTime? indati2m { get; set; }
        public int? inty { get; set; }
        public long inno { get; set; }
        public string irtaxid { get; set; }
        public int? inp { get; set; }
        public int? ins { get; set; }
        public string tins { get; set; }
        public string tinb { get; set; }
        public int? tob { get; set; }
        public string sbc { get; set; }
        public string bid { get; set; }
        public string bpc { get; set; }
        public string bbc { get; set; }
        public string bpn { get; set; }
        public int? ft { get; set; }
        public string scln { get; set; }
        public string scc { get; set; }
        public string crn { get; set; }
        public string cdcn { get; set; }
        public DateTime? cdcd { get; set; }
        public string billid { get; set; }
        public decimal? tprdis { get; set; }
        public decimal? tdis { get; set; }
        public decimal? tadis { get; set; }
        public decimal? tvam { get; set; }
        public decimal? todam { get; set; }
        public decimal? tbill { get; set; }
        public decimal? tonw { get; set; }
        public decimal? torv { get; set; }
        public decimal? tocv { get; set; }
        public int? setm { get; set; }
        public decimal? cap { get; set; }
        public decimal? insp { get; set; }
        public decimal? tvop { get; set; }
        public decimal? tax17 { get; set; }
    }
}
