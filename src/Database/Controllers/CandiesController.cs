using System;

namespace Step.Database.Controllers
{
    // The service-date licence check. The key scheme is not part of this code base: no key decodes
    // and no key is made, so the service date can only come from a valid key and otherwise has passed.
    public static class CandiesController
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);
        private static DateTime? lastCheck;

        public static bool IsTimeToMangeCandies()
        {
            DateTime now = DateTime.Now;
            if (lastCheck != null && now - lastCheck.Value < CheckInterval)
                return false;
            lastCheck = now;
            return true;
        }

        public static bool GetDataFromLincense(long license, bool machineNumberHasLetters, ref long date, ref int machineId, ref long hash)
        {
            return false;
        }

        public static bool GetPCLincense(bool machineNumberHasLetters, ref long date, ref int machineId, ref long hash)
        {
            return false;
        }

        // Dates are whole days since DateTime.MinValue. The PLC copy is rewritten from the PC one when
        // only the PC key is valid, or when both are valid and their dates differ.
        public static void ElaborateLincense(bool isValidPc, bool isValidPlc, long pcHash, long plcHash, long pcDate, long plcDate, out DateTime serviceDate, out bool writePlc)
        {
            if (isValidPc && isValidPlc)
            {
                serviceDate = FromDays(Math.Max(pcDate, plcDate));
                writePlc = pcDate != plcDate;
            }
            else if (isValidPc)
            {
                serviceDate = FromDays(pcDate);
                writePlc = true;
            }
            else if (isValidPlc)
            {
                serviceDate = FromDays(plcDate);
                writePlc = false;
            }
            else
            {
                serviceDate = DateTime.MinValue;
                writePlc = false;
            }
        }

        // Expired once the service date has passed; true when that changes the current bit.
        public static bool ElaborateExpiredBit(DateTime serviceDate, bool currentExpiredBit, out bool newExpiredBit)
        {
            newExpiredBit = serviceDate < DateTime.Now;
            return newExpiredBit != currentExpiredBit;
        }

        public static void SetPCLincense(int machineNumber, long serviceDay)
        {
            // No PC copy is kept: without the key scheme there is nothing that could read it back.
        }

        public static string SetLincenseFromData(int machineNumber, long serviceDay)
        {
            return "0";
        }

        private static DateTime FromDays(long days)
        {
            long maxDays = DateTime.MaxValue.Ticks / TimeSpan.TicksPerDay;
            return new DateTime(Math.Min(Math.Max(days, 0), maxDays) * TimeSpan.TicksPerDay);
        }
    }
}
