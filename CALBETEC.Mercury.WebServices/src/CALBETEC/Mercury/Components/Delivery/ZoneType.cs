namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// How a delivery zone is matched; the values are DELIVERY_ZONE_TYP ids.
    /// </summary>
    public enum ZoneType
    {
        /// <summary>By its latitude and longitude.</summary>
        POLITICAL = 1,
        /// <summary>By its MIF/MID map.</summary>
        ZIP = 2,
        /// <summary>By its postal-code list.</summary>
        POSTAL = 3
    }
}
