/*
 * Converts between amounts and text: SetMoney rounds to two places and appends the currency, and
 * GetMoney strips the currency and spaces, then parses, both under the current culture.
 */
using System;

namespace RENRAFEN.Modules.Billing
{
    public static class Money
    {
        public static bool GetMoney(string _MoneyString, string _Waehrung, out double Money)
        {
            _MoneyString = _MoneyString.Replace(_Waehrung, string.Empty);
            _MoneyString = _MoneyString.Replace(" ", string.Empty);
            
            // On failure, Money is 0 and false is returned.
            if (double.TryParse(_MoneyString, out Money))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string SetMoney(double _Value, string _Waehrung)
        {
           return Math.Round(_Value, 2).ToString("N") + " " + _Waehrung;
        }
    }
}
