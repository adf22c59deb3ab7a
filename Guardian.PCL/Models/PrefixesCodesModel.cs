using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    /// <summary>
    /// Model para converter o retorno da API https://restcountries.eu/ - E os Ddi's que possuem codigos compartilhados
    /// que não é possivel descobrir o código pelo ISOCode
    /// </summary>
    public class PrefixesCodesModel
    {
        /// <summary>
        /// A country can have more than one calling code, hence a list. It is null until set.
        /// </summary>
        public List<string> CallingCodes { get; set; }
        public string Alpha3Code { get; set; }
    }
}
