using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;

namespace Guardian.Helpers
{
    // The texts of the models (ParentModel, InstalledAppsModel) as the app shows them
    public static class TranslateModelsTexts
    {
        public static string PlanName(bool isPremium, bool isPremiumWaitingPayment, bool isFree, string planType)
        {
            if (!isPremium && !isPremiumWaitingPayment)
                return isFree ? "Grátis" : "Freemium";

            switch (planType)
            {
                case PlanType.PremiumUnlimitedBrowser:
                    return "Premium Completo";
                case PlanType.PremiumUnlimited:
                    return AppResources.PlanIntermediate;
                default:
                    return AppResources.Premium;
            }
        }

        public static string BePremiumText(bool isPremium, bool wasPremium) =>
            isPremium || wasPremium ? "Seja Premium novamente!" : "Quero ser Premium!";

        public static string PaymentIntervalText(bool isPremium, string paymentInterval)
        {
            if (!isPremium)
                return string.Empty;
            return paymentInterval == PaymentInterval.Annual ? "Anual" : paymentInterval == PaymentInterval.Monthly ? "Mensal" : string.Empty;
        }

        public static string TranslateExpireText(ParentModel parent) => parent.ExpireText;

        public static string TranslateExpireTextShort(ParentModel parent) => parent.ExpireTextShort;

        public static string ActionTranslation(string action) => action == "Installed" ? "Instalado" : "Desinstalado";
    }
}
