using System.Threading.Tasks;
using Guardian.PCL.Models;

namespace Guardian.Shared
{
    public interface IAppleSignIn
    {
        bool IsAvailable { get; }
        Task<ParentModel> SignInAsync();
    }
}
