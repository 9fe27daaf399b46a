/*
 * Holds shared number and file-name format strings, a password rule check and a helper that places
 * points on a horizontal circle. The static constructor builds the three character-class regexes
 * and detects the host OS once. It tests macOS before Linux and Windows, and falls back to
 * Unknown.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Utils;

public class CommonUtils
{
    public const string StrFormat_Thou = "#,##0";
    public const string StrFormat_Thou_1DP = "#,##0.0";
    public const string StrFormat_Thou_2DP = "#,##0.00";

    public const string DateFormat_LogFileName = "yy-MM-dd_HH-mm";
    
    //Regular Expression Functions
    private static readonly Regex hasNumber; //Must have a number
    private static readonly Regex hasUpperChar; //Must have an upper case character
    private static readonly Regex hasLowerChar; //Must have a lower case character
    
    const string MissingCharacters = "Passwords should be between 6 and 15 characters and contain lower case, upper case and numeric characters";

    static CommonUtils()
    {
        hasNumber = new Regex(@"[0-9]+");
        hasUpperChar = new Regex(@"[A-Z]+");
        hasLowerChar = new Regex(@"[a-z]+");

        // The first matching platform sets OperatingSystem and returns, so it is assigned exactly
        // once.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            OperatingSystem = Enum_OperatingSystem.MacOSX;
            return;
        }
        
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            OperatingSystem = Enum_OperatingSystem.Linux;
            return;
        }
        
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            OperatingSystem = Enum_OperatingSystem.Windows;
            return;
        }

        OperatingSystem = Enum_OperatingSystem.Unknown;
    }


    public static Enum_OperatingSystem OperatingSystem { get; private set; }

    /// <summary>
    /// Checks run in order: empty or whitespace, then a missing lower case, upper case or digit
    /// character, then a length outside 6 to 15 inclusive. The first failure sets error_msg and
    /// returns false, e.g. "abcdef" fails the character check before length is tested.
    /// </summary>
    public static bool PasswordRuleTest(string password, out string error_msg)
    {
        error_msg = string.Empty;

        if (string.IsNullOrWhiteSpace(password))
        {
            error_msg = "Password should not be empty";
            return false;
        }

        if (!hasLowerChar.IsMatch(password) || !hasUpperChar.IsMatch(password) || !hasNumber.IsMatch(password))
        {
            error_msg = MissingCharacters;
            return false;
        }

        if (password.Length < 6 || password.Length > 15)
        {
            error_msg = MissingCharacters;
            return false;
        }

        return true;
    }
    
    /// <summary>
    ///  Returns <c>Vector3</c> coordinates based on a given circle, iteration and resolution
    /// </summary>
    public static Vector3 GetCircleVector(int i, int tessellation, float scale)
    {
        // Gives point i of tessellation evenly spaced points on a circle of radius scale in the XZ
        // plane, e.g. i 1 of 4 gives angle π/2 and roughly (0, 0, scale).
        var angle = i * MathHelper.TwoPi / tessellation;
        var dx = (float)Math.Cos(angle) * scale;
        var dz = (float)Math.Sin(angle) * scale;
        return new Vector3(dx, 0, dz);
    }
}
