/*
 * Checks two display helpers: formatting a nullable date in the Persian calendar, including the
 * empty result for null, and the Persian label for each invoice send status, including the
 * fallback text for a value outside the listed cases.
 */
using System;
using Modian.Tax.Eunms;
using Modian.Tax.UI.Extensions;
using Xunit;

namespace Modian.Tax.Tests
{
    public class ExtensionHelperTests
    {
        [Fact]
        public void ToPersianDateTime_formats_in_the_Persian_calendar()
        {
            // Month, day and time parts come out zero-padded to two digits, as the expected 09, 08
            // and 05 show.
            Assert.Equal("1405/09/23 08:05:09", ((DateTime?)new DateTime(2026, 12, 14, 8, 5, 9)).ToPersianDateTime());
            Assert.Equal("", ((DateTime?)null).ToPersianDateTime());
        }

        [Theory]
        [InlineData(InvoiceSendStatus.NotSend, "پیش نویس")]
        [InlineData(InvoiceSendStatus.Sent, "ارسال اولیه")]
        [InlineData(InvoiceSendStatus.SuccessSend, "ارسال موفق")]
        [InlineData(InvoiceSendStatus.SendError, "خطا در ارسال")]
        [InlineData(InvoiceSendStatus.ErrorReceived, "ناموفق")]
        [InlineData((InvoiceSendStatus)0, "وضعیت نامشخص")]
        public void ToPersianInvoiceSendStatus_names_each_status(InvoiceSendStatus status, string text)
        {
            Assert.Equal(text, status.ToPersianInvoiceSendStatus());
        }
    }
}
