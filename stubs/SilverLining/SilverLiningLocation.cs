// Stand-in for the SilverLining sky library's SilverLiningLocation: latitude and longitude in
// degrees (north and east positive).
public class SilverLiningLocation
{
    double m_Latitude, m_Longitude, m_Altitude;

    public void SetLatitude(double latitude) { m_Latitude = latitude; }
    public void SetLongitude(double longitude) { m_Longitude = longitude; }
    public void SetAltitude(double altitude) { m_Altitude = altitude; }
    public double GetLatitude() { return m_Latitude; }
    public double GetLongitude() { return m_Longitude; }
    public double GetAltitude() { return m_Altitude; }
}
