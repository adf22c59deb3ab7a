// Stands in for Plugin.FacebookClient (the real library can't be had here). Facebook's sign-in answers with
// the account that the GUARDIAN_FACEBOOK_ACCOUNT setting names ("Maria Silva <maria@example.com>"), else the
// user refuses (Canceled); profile data asked for before a successful login is Unauthorized.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.FacebookClient.Abstractions;
using Xamarin.Forms;

namespace Plugin.FacebookClient.Abstractions
{
    public enum FacebookActionStatus { Completed, Canceled, Unauthorized, Error }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, string message, T data = default)
        {
            Status = status;
            Message = message;
            Data = data;
        }

        public FacebookActionStatus Status { get; }
        public string Message { get; }
        public T Data { get; }
    }

    public interface IFacebookClient
    {
        Task<FacebookResponse<bool>> LoginAsync(string[] permissions);
        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions = null);
    }
}

namespace Plugin.FacebookClient
{
    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new FacebookClientManager();
    }

    class FacebookClientManager : IFacebookClient
    {
        Dictionary<string, string> profile;

        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions)
        {
            var account = Environment.GetEnvironmentVariable("GUARDIAN_FACEBOOK_ACCOUNT")?.Trim() ?? "";
            int lt = account.LastIndexOf('<');
            if (lt <= 0 || !account.EndsWith(">"))
            {
                profile = null;
                ConsoleScreen.Print("[facebook] login canceled");
                return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Canceled, "Login com o Facebook cancelado.", false));
            }
            string name = account.Substring(0, lt).Trim(), email = account.Substring(lt + 1, account.Length - lt - 2).Trim();
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
            var id = (BitConverter.ToUInt64(hash, 0) % 9_000_000_000_000_000UL + 1_000_000_000_000_000UL).ToString();
            profile = new Dictionary<string, string> { ["id"] = id, ["name"] = name, ["email"] = email };
            ConsoleScreen.Print($"[facebook] login {name} <{email}>");
            return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Completed, "", true));
        }

        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions = null)
        {
            if (profile == null)
                return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Unauthorized, "Faça login no Facebook primeiro."));
            var data = fields.Where(profile.ContainsKey).ToDictionary(f => f, f => profile[f]);
            return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Completed, "", JsonSerializer.Serialize(data)));
        }
    }
}
