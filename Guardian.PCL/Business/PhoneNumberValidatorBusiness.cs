/*
 * Validate resolves to null for every number without sending any request; the class otherwise only
 * inherits BaseBusiness.
 */
using System.Net;
using System.Threading.Tasks;
using Guardian.PCL.Models.Amazon;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class PhoneNumberValidatorBusiness : BaseBusiness
    {
        public static async Task<TelephoneValidatorModel> Validate(string number)
        {
            return null;

        }

        private WebClient _httpClient;
    }
}
