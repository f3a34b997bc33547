/*
 * Holds the support tool version shown in the window and written into every report mail.
 */
using System;

namespace NorvoLin
{
    static class SupportVersion
    {
        public static readonly Version version = new Version(24, 10, 9, 1);
    }
}
