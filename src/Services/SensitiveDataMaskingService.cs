/*
 * Replaces the first JSON string value of a password property with a fixed placeholder. The key is
 * matched case-insensitively. Only the first occurrence is masked, and input that does not fit the
 * pattern is returned unchanged.
 */
namespace FenleLio.SecureConnect.Services
{
    public static class SensitiveDataMaskingService
    {
        public static string MaskPasswordPropertyInJson(string message)
        {
            if (string.IsNullOrEmpty(message) || !message.ToLower().Contains("\"password\":"))
            {
                return message;
            }

            // Index just past the colon of the first match. It is found in a lowercased copy and
            // then applied to the original message.
            int passwordPropertyClosingQuotationPosition = message.ToLower().IndexOf("\"password\":") + "\"password\":".Length;
            string text = message.Substring(passwordPropertyClosingQuotationPosition);
            int firstQuotationPosition = -1;
            int secondQuotationPosition = -1;
            for (int i = 0; i < text.Length; i++)
            {
                // Only whitespace may stand between the colon and the opening quote. A number,
                // null or any other token stops the scan and leaves the message unmasked.
                if (firstQuotationPosition == -1 && text[i] != '\"' && !char.IsWhiteSpace(text[i]))
                {
                    break;
                }

                if (text[i] == '\"')
                {
                    if (firstQuotationPosition == -1)
                    {
                        firstQuotationPosition = i;
                    }
                    else
                    {
                        secondQuotationPosition = i;
                        break;
                    }
                }
            }

            if (secondQuotationPosition == -1 || firstQuotationPosition == -1)
            {
                return message;
            }

            // Positions found in text are shifted by the prefix length to index the original. For
            // example, {"Password": "abc"} becomes {"Password": "xxxxxxx"}.
            return message.Substring(0, firstQuotationPosition + passwordPropertyClosingQuotationPosition) + "\"xxxxxxx\"" + message.Substring(secondQuotationPosition + 1 + passwordPropertyClosingQuotationPosition);
        }
    }

}
