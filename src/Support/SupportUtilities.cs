/*
 * Formats numeric strings for display and maps numbers to labels. Money strings get their integer
 * part split into space-separated groups of three digits, with a fixed or trimmed fraction.
 * Register numbers are laid out in dashed blocks of four, and month numbers map to Russian month
 * names. All methods used here are static and share no state.
 */
using System;
using System.Collections.Generic;

namespace Support
{
  internal class SupportUtilities
  {
    public SupportUtilities()
    { 
      
    }

    /// <summary>
    /// Returns the folder of the running module with its trailing separator, so a file name can be
    /// appended directly.
    /// </summary>
    internal static string GetExePath()
    {
      string modulePath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
      // Cutting just past the last '\' or '/' works with either separator; a path with neither
      // gives -1 + 1 = 0, so the result is an empty string.
      return modulePath.Substring(0, modulePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
    }

    /// <summary>
    /// With IsDigitPanel false, "-1234567,891" loses its sign, rounds to "1234567.89", is grouped
    /// from the right into "1 234 567.89" and returns "-1 234 567.89". With IsDigitPanel true
    /// nothing is rounded, but the fraction is cut to two places, so "12.345" gives "12.34".
    /// </summary>
    internal static string GetMoneyString(string value, bool IsDigitPanel, System.Globalization.NumberFormatInfo nfi)
    {
      string strEndPart = "";
      string strBeginPart = "";
      // Commas become points because every later split searches for '.'. The F2 formatting below
      // must also produce '.' under nfi for the fraction to be found.
      value = value.Replace(",", ".");
      #region Минус
      string sMinus = "";
      // An empty value throws here, because the first character is read without a length check.
      if (value[0] == '-')
      {
        sMinus = "-";
        value = value.Remove(0, 1);
      }
      #endregion
      if (!IsDigitPanel)
        value = Convert.ToDouble(value, nfi).ToString("F2", nfi);

      #region Расчитывем целую часть
      int Position_point = value.IndexOf(".");
      if (Position_point != -1) //есь коп
      {
        strEndPart = value.Substring(Position_point, value.Length - Position_point);
        value = value.Substring(0, Position_point);
      }
			#endregion

      #region Цикл

      for (int i = 0; i < value.Length; i++)
      {
        // Digits are taken right to left. Each full group of three is prepended to strEndPart,
        // with a space inserted unless strEndPart still begins with the decimal point.
        strBeginPart = value[value.Length - i - 1] + strBeginPart;

        if (strBeginPart.Length == 3)
        {
          if (strEndPart != "")
            if (strEndPart[0] != '.')
              strEndPart = " " + strEndPart;
          strEndPart = strBeginPart + strEndPart;
          strBeginPart = "";
        }
      }

			#endregion

      #region Остаток целой части
      // One or two leading digits left over from the loop become the first group, as the "1" in "1
      // 234".
      if (strBeginPart != "")
      {
        if (strEndPart != "")
        {
          if (strEndPart[0] != '.')
            strEndPart = " " + strEndPart;
        }

        strEndPart = strBeginPart + strEndPart;
      }

			#endregion

      #region Коопейки
      if (IsDigitPanel)
      {
        int position_pont = strEndPart.IndexOf(".");
        // Only a point after the first character counts, so a value beginning with '.' keeps its
        // full fraction.
        if (position_pont > 0) //есь коп
        {
          if (strEndPart.Length - position_pont > 3)
            strEndPart = strEndPart.Substring(0, position_pont + 3);
        }
      }
      #endregion

      return sMinus + strEndPart; 
    }

    /// <summary>
    /// Unlike GetMoneyString, no leading minus is stripped and the fraction keeps up to ten places.
    /// With IsView, "1500" becomes "1 500.0000000000", is trimmed to "1 500." and then loses the
    /// bare point, giving "1 500". The value "2.5" is trimmed to "2.5" and padded to "2.50".
    /// </summary>
    internal static string GetMoneyString2(string value, bool IsDigitPanel, bool IsView, System.Globalization.NumberFormatInfo nfi)
    {
      string strEndPart = "";
      string strBeginPart = "";
      value = value.Replace(",", ".");

      if (!IsDigitPanel)
      {
        value = Convert.ToDouble(value, nfi).ToString("F10", nfi);
      }

      #region Расчитывем целую часть
      int Position_point = value.IndexOf(".");
      if (Position_point != -1) //есь коп
      {
        strEndPart = value.Substring(Position_point, value.Length - Position_point);
        value = value.Substring(0, Position_point);
      }
      #endregion

      #region Цикл

      for (int i = 0; i < value.Length; i++)
      {
        strBeginPart = value[value.Length - i - 1] + strBeginPart;

        if (strBeginPart.Length == 3)
        {
          if (strEndPart != "")
            if (strEndPart[0] != '.')
              strEndPart = " " + strEndPart;
          strEndPart = strBeginPart + strEndPart;
          strBeginPart = "";
        }
      }

      if (strBeginPart != "")
      {
        if (strEndPart != "")
        {
          if (strEndPart[0] != '.')
            strEndPart = " " + strEndPart;
        }

        strEndPart = strBeginPart + strEndPart;
      }
      #endregion

      #region Коопейки

      int position_pont = strEndPart.IndexOf(".");
      if (position_pont > 0) //есь коп
      {
        if (strEndPart.Length - position_pont > 11)
          strEndPart = strEndPart.Substring(0, position_pont + 11);

        if (IsView)
        {
          strEndPart = strEndPart.TrimEnd(new char[] { '0' });

          position_pont = strEndPart.IndexOf(".");
          // Padding happens only when digits remain after the point, so at least two decimals
          // show; a bare trailing point is removed instead.
          if (position_pont < strEndPart.Length - 1)
            strEndPart = strEndPart.PadRight(position_pont + 3, '0');

          strEndPart = strEndPart.TrimEnd(new char[] { '.'});
        }
      }
			#endregion

      return strEndPart;
    }

    /// <summary>
    /// Strips separators and lays the first 20 characters out as five dash-joined blocks of four,
    /// filling missing positions with 'X', so "12345" gives "1234-5XXX-XXXX-XXXX-XXXX". Characters
    /// past the twentieth are dropped, and the dash after the last block is trimmed.
    /// </summary>
    internal static string GetRegisterString(string value)
    {
      string strResult = "";

      value = value.Replace(",", ".");
      value = value.Replace(".", "");

      for (int i = 0; i < 20; i++)
      {
        if (i < value.Length)
          strResult = strResult + value[i];
        else
          strResult += "X";

        if ((i + 1) % 4 == 0)
          strResult += "-";
      }

      return strResult.TrimEnd(new char[] { '-' });
    }

    /// <summary>
    /// Maps 1 to 12 to the nominative Russian month name; any other number, including 0, returns
    /// "Все" ("All").
    /// </summary>
    internal static string GetMonthName(int Value)
    {
      string Month = "";

      switch (Value)
      {        
        case 12:
          Month = "Декабрь";
          break;
        case 11:
          Month = "Ноябрь";
          break;
        case 10:
          Month="Октябрь";
          break;
        case 4:
          Month="Апрель";
          break;
        case 3:
          Month="Март";
          break;
        case 5:
          Month="Май";
          break;
        case 7:              
          Month="Июль";
          break;
        case 6:
          Month="Июнь";
          break;
        case 9:
          Month="Сентябрь";
          break;
        case 2:
          Month="Февраль";
          break;
        case 1:
          Month="Январь";
          break;
        case 8:
          Month="Август";
          break;
        default:
          Month = "Все";
          break;
      }
      return Month;
    }

    /// <summary>
    /// Returns the lowercase genitive month form, with the same "Все" result for numbers outside 1
    /// to 12.
    /// </summary>
    internal static string GetMonthName2(int Value)
    {
      string Month = "";

      switch (Value)
      {        
        case 12:
          Month = "декабря";
          break;
        case 11:
          Month="ноября";
          break;
        case 10:
          Month="октября";
          break;
        case 4:
          Month = "апреля";
          break;
        case 1:
          Month = "января";
          break;
        case 3:
          Month = "марта";
          break;
        case 5:
          Month = "мая";
          break;
        case 7:
          Month="июля";
          break;
        case 6:
          Month="июня";
          break;
        case 9:
          Month="сентября";
          break;
        case 2:
          Month="февраля";
          break;
        case 8:
          Month="августа";
          break;
        default:
          Month = "Все";
          break;
      }
      return Month;
    }

  }
}
