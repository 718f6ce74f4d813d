/*
 * Display helpers written as extension methods: one turns a nullable DateTime into a
 * Persian-calendar date-time string, and the other maps an invoice send status to a Persian label;
 * neither keeps any state.
 */
using System;
using System.Globalization;
using Modian.Tax.Eunms;

namespace Modian.Tax.UI.Extensions
{
    public static class ExtensionHelper
    {
        public static string ToPersianDateTime(this DateTime? dateTime)
        {
            // A null date gives an empty string instead of a formatted value.
            if (dateTime == null)
                return "";
            var pc = new PersianCalendar();

            // Each part comes from PersianCalendar, and month, day, hour, minute and second are
            // padded to two digits, giving a year/MM/dd HH:mm:ss layout.
            return
                $"{pc.GetYear(dateTime ?? DateTime.Now)}/{pc.GetMonth(dateTime ?? DateTime.Now).ToString("00")}/{pc.GetDayOfMonth(dateTime ?? DateTime.Now).ToString("00")} {pc.GetHour(dateTime ?? DateTime.Now).ToString("00")}:{pc.GetMinute(dateTime ?? DateTime.Now).ToString("00")}:{pc.GetSecond(dateTime ?? DateTime.Now).ToString("00")}";
        }

        public static string ToPersianInvoiceSendStatus(this InvoiceSendStatus status)
        {
            switch (status)
            {
                case InvoiceSendStatus.PreDraft:
                    return "پیش نویس";
                case InvoiceSendStatus.FirstSend:
                    return "ارسال اولیه";
                case InvoiceSendStatus.SuccessSend:
                    return "ارسال موفق";
                case InvoiceSendStatus.Failed:
                    return "خطا در ارسال";
                case InvoiceSendStatus.Unsuccessfully:
                    return "ناموفق";
                default:
                    return "وضعیت نامشخص";
            }
        }
    }
}
