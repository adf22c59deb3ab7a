using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Guardian.PCL.Business;

namespace Guardian.Shared.Helpers
{
    // The profile pictures' storage, beside the Guardian API: images/{name}, as ProfilePictureUrl names them
    public static class ImageManager
    {
        static readonly HttpClient Storage = new HttpClient { BaseAddress = BaseBusiness.ApiUrl };

        public static async Task UploadImage(Stream image, string imageName)
        {
            var response = await Storage.PutAsync("images/" + imageName, new StreamContent(image));
            response.EnsureSuccessStatusCode();
        }
    }
}
