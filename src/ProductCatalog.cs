/*
 * Maps numeric product codes to display names through a fixed table of ProductEntry records.
 * ProductName finds a code with IndexOf, a linear scan that returns the table position or -1, and
 * builds a fallback name when the code is absent. Entries are created once when the static array
 * is initialized and cannot be changed from outside, since their setters are private.
 */
using System;

using UtilityCommon.Legacy;

/// <summary>
/// One table row; only Code and Name can be read back from an instance.
/// </summary>
public class ProductEntry
{
    private int mPowerLog_ProductNo;
    private string mProductName;
    private string mProductNickname;
    private ePscadEdition mEdition;
    private int mMajor;
    private int mMinor;

    /// <summary>
    /// Stores each argument through the private setters, which write straight to the backing
    /// fields.
    /// </summary>
    public ProductEntry(int  productNo, 
                    string productName, 
                    string productNickname, 
                    bool   isPrivate, 
                    ePscadEdition edition, 
                    int major, int minor)
    {
        Code = productNo;
        Name = productName;
        ProductNickname = productNickname;
        Edition = edition;
        Major = major;
        Minor = minor;
    }

    /// <summary>
    /// The value IndexOf compares against the requested code.
    /// </summary>
    public int Code
    {
        get { return mPowerLog_ProductNo; }
        private set { mPowerLog_ProductNo = value; }
    }

    public string Name
    {
        get { return mProductName; }
        private set { mProductName = value; }
    }

    private string ProductNickname
    {
        set { mProductNickname = value; }
    }

    private ePscadEdition Edition
    {
        set { mEdition = value; }
    }

    private int Major
    {
        set { mMajor = value; }
    }

    private int Minor
    {
        set { mMinor = value; }
    }
}

public static class ProductCatalog
{
    /// <summary>
    /// IndexOf returns the first match scanning from the top, so position follows this order, e.g.
    /// code 114 is at index 2. The codes listed are all distinct, so each one resolves to a single
    /// entry.
    /// </summary>
    static ProductEntry[] mPossibleProducts = new ProductEntry[] {
        new ProductEntry( 91, "Pscad X4 Beta"             , "Pro"             , true , ePscadEdition.PscadPro, 9, 9),
        new ProductEntry(124, "PSCAD 9 Professional"      , "Pro"             , true , ePscadEdition.PscadPro, 9, 0),
        new ProductEntry(114, "PSCAD 8 Professional"      , "Pro"             , true , ePscadEdition.PscadPro, 8, 0),
        new ProductEntry(104, "PSCAD 7 Professional"      , "Pro"             , true , ePscadEdition.PscadPro, 7, 0),
        new ProductEntry( 94, "PSCAD 6 Professional"      , "Pro"             , true , ePscadEdition.PscadPro, 6, 0),
        new ProductEntry( 84, "PSCAD 5 Professional"      , "Pro"             , true , ePscadEdition.PscadPro, 5, 0),
        new ProductEntry( 74, "PSCAD X4 Professional"     , "Pro"             , true , ePscadEdition.PscadPro, 4, 3),
        new ProductEntry( 72, "PSCAD X4 Educational"      , "Edu"             , true , ePscadEdition.PscadEdu, 4, 3),
        new ProductEntry( 64, "Professional v4"            , "Pro"             , true , ePscadEdition.PscadPro, 4, 0),
        new ProductEntry( 62, "Educational v4"             , "Edu"             , true , ePscadEdition.PscadEdu, 4, 0),
        new ProductEntry( 61, "Relay 4"                    , "Relay"           , true , ePscadEdition.PscadRel, 4, 0),
        new ProductEntry( 24, "Commercial  3.0"            , "Pro"             , true , ePscadEdition.PscadPro, 3, 0),
        new ProductEntry( 23, "Educational 3.0"            , "Edu"             , true , ePscadEdition.PscadEdu, 3, 0),
        new ProductEntry( 31, "Relay 3.1 (User)"           , "Relay"           , true , ePscadEdition.PscadRel, 3, 0),
        new ProductEntry( 59, "Expanded Licensing"         , "Expanded Licensing", true , ePscadEdition.PscadANY , 0, 0),
        new ProductEntry( 41, "Loadflow (User)"            , "Loadflow"        , true , ePscadEdition.PscadANY , 0, 0),
        new ProductEntry( 42, "Loadflow (Developer)"       , "Loadflow"        , false, ePscadEdition.PscadANY , 0, 0),
        new ProductEntry( 51, "Freq Domain HAP"            , "FDHAP"           , true , ePscadEdition.PscadANY , 0, 0),
        new ProductEntry(300, "E-TRAN Version 1"           , "E-TRAN"          , true , ePscadEdition.PscadANY , 0, 0),
        new ProductEntry(400, "LiveWire 2.0"               , "LiveWire"        , true , ePscadEdition.PscadANY , 0, 0),
    };

    public static string ProductName(int powerlogProductNo)
    {
        int index = IndexOf(powerlogProductNo);

        // The bounds check sends the -1 from IndexOf, or any out-of-range index, to the fallback
        // branch.
        if (index >= 0 && index < mPossibleProducts.Length)
        {
            return mPossibleProducts[index].Name;
        }
        else
        {
            // An unknown code such as 5 yields "Product 5".
            return "Product " + powerlogProductNo.ToString();
        }
    }

    /// <summary>
    /// Checks index 0 first, then advances one entry per pass; the length check after each
    /// increment ends the loop with -1 once all 20 entries have failed to match.
    /// </summary>
    public static int IndexOf(int powerlogProductNo)
    {
        int index = 0;

        while (true)
        {
            // Code is the only field compared, so the table's names play no part in the lookup.
            if (mPossibleProducts[index].Code == powerlogProductNo)
            {
                return index;
            }
            else
            {
                index++;
            }

            if (index >= mPossibleProducts.Length)
            {
                return -1;
            }
        }
    }
}
