/*
 * Holds shared billing lookup data for the whole process. Contract types are created once in the
 * static constructor, while clients, reference types, currencies and scale types are each created
 * on the first read of their property and reused after that. Later reads return the same instance,
 * so a change made through one caller is seen by all others.
 */
using System.Collections.Generic;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Verwaltet statische Klassen für häufige Verwendung der gleichen Datensätze
    /// </summary>
    public class StaticTables
    {
        /// <summary>
        /// Runs once, before the first use of any static member of this class, so the
        /// ReferenceTypes and Currencies Initialize calls happen before any property is read.
        /// </summary>
        static StaticTables()
        {
            ReferenceTypes.Initialize();
            Currencies.Initialize();
            contractTypes = new ContractTypes();
        }

        private static ContractTypes contractTypes;

        /// <summary>
        /// Returns the SelectableTypes list of the shared contract types, not the whole
        /// ContractTypes object.
        /// </summary>
        public static IList<ContractType> ContractTypesUIList
        {
            get
            {
                return contractTypes.SelectableTypes;
            }
        }

        public static ContractTypes ContractTypes
        {
            get { return contractTypes; }
        }


        private static Clients clients;

        public static Clients Clients
        {
            get
            {
                // Created on the first read and kept for the rest of the process; the reference
                // type and currency properties below follow the same pattern.
                if (clients == null)
                {
                    clients = new Clients();
                }

                return clients;
            }
        }

        private static ReferenceTypes referenceTypes;

        public static ReferenceTypes ReferenceTypes
        {
            get
            {
                if (referenceTypes == null)
                {
                    referenceTypes = new ReferenceTypes();
                }

                return referenceTypes;
            }
        }

        private static List<ScaleType> scaleTypes;

        public static List<ScaleType> ScaleTypes
        {
            get
            {
                if (scaleTypes == null)
                {
                    // Two fixed choices: "Einfach" with IsCumulative false and "Kumulativ" with
                    // IsCumulative true. Every caller gets this same list object and can modify
                    // it.
                    scaleTypes = new List<ScaleType>();
                    scaleTypes.Add(new ScaleType() { IsCumulative = false, Caption = "Einfach" });
                    scaleTypes.Add(new ScaleType() { IsCumulative = true, Caption = "Kumulativ" });
                }

                return scaleTypes;
            }
        }

        private static CurrencyList currencies;

        public static CurrencyList Currencies
        {
            get
            {
                if (currencies == null)
                {
                    currencies = new CurrencyList();
                }

                return currencies;
            }
        }

    }
}
