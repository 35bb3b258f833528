/*
 * Converts values into display forms: GenderType to a one-character label, ColorType to a
 * System.Drawing.Color, and an integer to a ColorType. Each method is a plain lookup with a
 * default for any value it does not handle.
 */
using System;

public static class MyUtil
{
    public static string GetGenderName(GenderType gender)
    {
        switch (gender)
        {
            case GenderType.Female:
                return "女";
            case GenderType.Male:
                return "男";
            default:
                // Any value other than Female or Male yields an empty string.
                return string.Empty;
        }
    }

    /// <summary>
    /// 列挙型で色が分かるなら簡潔に変換する
    /// </summary>
    /// <param name="ct">色の種類</param>
    public static System.Drawing.Color GetColorObject(ColorType ct)
    {
        System.Drawing.Color color;

        switch (ct)
        {
            case ColorType.Red:
                color = System.Drawing.Color.Red;
                break;
            case ColorType.Yelow:
                color = System.Drawing.Color.Yellow;
                break;
            case ColorType.Green:
                color = System.Drawing.Color.Green;
                break;
            case ColorType.Blue:
                color = System.Drawing.Color.Blue;
                break;
            case ColorType.LightBlue:
                color = System.Drawing.Color.LightBlue;
                break;
            case ColorType.Purple:
                color = System.Drawing.Color.Purple;
                break;
            case ColorType.White:
                color = System.Drawing.Color.White;
                break;
            // Any ColorType not listed above maps to Black.
            default:
                color = System.Drawing.Color.Black;
                break;
        }

        return color;
    }

    public static ColorType Int2ColorType(int i)
    {
        ColorType ret = ColorType.Red;
        
        // Only i from 0 up to one less than the number of ColorType names is cast; for example,
        // -1, or a value equal to that count, returns Red.
        if(0 <= i && i < Enum.GetNames(typeof(ColorType)).Length) 
        {
            ret = (ColorType)i;
        }

        return ret;
    }
}
