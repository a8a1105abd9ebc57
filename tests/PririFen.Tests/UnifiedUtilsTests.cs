/*
 * xUnit theories pass input strings to UnifiedUtils' Portuguese tax ID, postal code and phone
 * number validators and compare each result with the expected boolean.
 */
using IxroVex.Unified;
using Xunit;

namespace PririFen.Tests
{
    public class UnifiedUtilsTests
    {
        /// <summary>
        /// The letter case is expected to fail even though it is nine characters long.
        /// </summary>
        [Theory]
        [InlineData("501964843", true)]
        [InlineData("123456780", false)]   // wrong check digit
        [InlineData("423456789", false)]   // no NIF starts with 4 (other than 45)
        [InlineData("12345678a", false)]
        public void TaxIdNeedsNineDigitsAValidPrefixAndItsCheckDigit(string taxId, bool valid)
        {
            Assert.Equal(valid, UnifiedUtils.ValidatePortugueseTaxId(taxId));
        }

        /// <summary>
        /// The seven digits without a dash are expected to fail.
        /// </summary>
        [Theory]
        [InlineData("1000-001", true)]
        [InlineData("1000001", false)]
        public void PostalCodeIsFourDigitsDashThreeDigits(string postalCode, bool valid)
        {
            Assert.Equal(valid, UnifiedUtils.ValidatePortuguesePostalCode(postalCode));
        }

        /// <summary>
        /// The valid case includes a +351 prefix and spaces; the rejected case starts with 8.
        /// </summary>
        [Theory]
        [InlineData("+351 212 345 678", true)]
        [InlineData("812345678", false)]
        public void PhoneNumberIsNineDigitsOfAPortugueseRange(string phoneNumber, bool valid)
        {
            Assert.Equal(valid, UnifiedUtils.ValidatePortuguesePhoneNumber(phoneNumber));
        }
    }
}
