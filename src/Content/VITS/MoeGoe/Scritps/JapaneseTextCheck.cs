namespace Content.VITS.MoeGoe.Scritps
{
    /// <summary>
    /// Guesses the language tag for MoeGoe: any kana makes the text Japanese, otherwise any CJK
    /// ideograph makes it Chinese.
    /// </summary>
    public static class JapaneseTextCheck {
        public static bool IsJapaneseNotChinese(string text) {
            if (string.IsNullOrEmpty(text)) {
                return false;
            }
            foreach (var c in text) {
                // 平假名、片假名及片假名音扩展
                if ((c >= '\u3040' && c <= '\u30FF') || (c >= '\u31F0' && c <= '\u31FF') || (c >= '\uFF66' && c <= '\uFF9F')) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsChinese(string text) {
            if (string.IsNullOrEmpty(text)) {
                return false;
            }
            foreach (var c in text) {
                // CJK统一汉字及扩展A
                if ((c >= '\u4E00' && c <= '\u9FFF') || (c >= '\u3400' && c <= '\u4DBF')) {
                    return true;
                }
            }
            return false;
        }
    }
}
