/*
 * Turns the wrapped diagnostic's configuration text into item ids. It calls the configuration
 * getter on the wrapper with no arguments and splits the string result into newline-separated
 * records. The second comma-separated field of each record is collected, and a null or empty
 * result gives an empty list.
 */
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DiagnosticResults;
using System;
using System.Collections.Generic;
using System.Linq;
using BluetoothDiag;
using UIEngine;

namespace Torritix.TechHub.Plugins
{
    internal class BluetoothDiagWrapperHelper : BaseDiagWrapperHelper<BluetoothDiag.BluetoothDiagnostic>
    {
        public override List<string> GetValidItemIds()
        {
            if (_getConfiguration is null)
            {
                throw new NotImplementedException();
            }

            string[]? itemRecords = (_getConfiguration.Invoke(_wrapper, null) as string)?.Split("\n", StringSplitOptions.RemoveEmptyEntries);
            List<string> validItemIds = new();
            if (itemRecords is not null && itemRecords.Any())
            {
                foreach (string itemRecord in itemRecords)
                {
                    string[] itemData = itemRecord.Split(",", StringSplitOptions.RemoveEmptyEntries);
                    // Empty fields are dropped before counting, so "a,,b" splits to ["a","b"] and
                    // yields "b"; records with fewer than two non-empty fields are skipped.
                    if (itemData.Length >= 2)
                    {
                        validItemIds.Add(itemData[1]);
                    }
                }
            }

            return validItemIds;
        }
    }
}
