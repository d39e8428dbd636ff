/*
 * Extension helpers for lenient boolean parsing of argument text and for scroll-rect positioning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Belvovan.RuntimeTerminal.Misc
{
    public static class TerminalUtils
    {
        /// <summary>
        /// Matching trims and ignores case, so " Yes " gives true; unrecognized text returns false
        /// with boolean set to false, so callers must check the return value.
        /// </summary>
        public static bool ParseBoolean(this string arg, out bool boolean)
        {
            switch (arg.Trim().ToLowerInvariant())
            {
                case "0":
                case "false":
                case "no":
                case "n":
                    boolean = false;
                    return true;
                case "1":
                case "true":
                case "yes":
                case "y":
                    boolean = true;
                    return true;
                default:
                    boolean = false;
                    return false;
            }
        }

        public static void ScrollToTop(this ScrollRect scrollRect)
        {
            // A normalized y of 1 is the top of the content and 0 is the bottom.
            scrollRect.normalizedPosition = new Vector2(0, 1f);
        }

        public static void ScrollToBottom(this ScrollRect scrollRect)
        {
            if (scrollRect == null) return;
            
            scrollRect.normalizedPosition = new Vector2(0, 0f);
        }
    }
}
