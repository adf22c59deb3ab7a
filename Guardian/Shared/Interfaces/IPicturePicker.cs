using System.IO;
using System.Threading.Tasks;

namespace Guardian.Shared.Interfaces
{
    public interface IPicturePicker
    {
        Task<Stream> GetImageStreamAsync();
    }
}
