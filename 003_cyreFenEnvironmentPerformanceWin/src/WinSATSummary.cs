using System.Management;

namespace cyreFen.Environment.Performance.WinSAT
{
    //
    // Summary:
    // This class is designed to assist in viewing WinSAT metrics on the system
    // this requires the system be in Windows Vista or Windows 7, but should have
    // no side effects on systems that are not. 
    //
    public class WinSATSummary
    {
        //
        // Summary:
        // Gets the CPU Score
        //
        // Returns:
        // returns a string representing the score
        public string CPU { get; private set; }
        //
        // Summary:
        // Gets the Memory Score
        //
        // Returns:
        // returns a string representing the score
        public string Memory { get; private set; }
        //
        // Summary:
        // Gets the Graphics Score
        //
        // Returns:
        // returns a string representing the score
        public string Graphics { get; private set; }
        //
        // Summary:
        // Gets the DirectX 3D Score
        //
        // Returns:
        // returns a string representing the score
        public string DirectX3D { get; private set; }
        //
        // Summary:
        // Gets the Disk Performance
        //
        // Returns:
        // returns a string representing the score
        public string Disk { get; private set; }
        //
        // Summary:
        // Gets the Full WinSAT summary data
        //
        // Returns:
        // returns a string representation of all the data from WinSAT
        public string FullInformation { get; private set; }
        /// <summary>
        /// Builds a summary from the Win32_WinSAT management class. It throws
        /// InvalidOperationException when the OS major version is below 6.
        /// </summary>
        public static WinSATSummary GetSummary()
        {
            // Any major version of 6 or higher passes, so this runs on versions later than Windows
            // 7 as well.
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                using (ManagementClass mgmtClass = new ManagementClass("win32_winsat"))
                using (ManagementObjectCollection instances = mgmtClass.GetInstances())
                {
                    WinSATSummary score = new WinSATSummary();
                    // Each instance overwrites the score properties, so the last instance's values
                    // remain. With no instances, every property stays null and the empty summary is
                    // still returned.
                    foreach (ManagementBaseObject obj in instances)
                    {
                        score.CPU = obj["cpuscore"].ToString();
                        score.DirectX3D = obj["d3dscore"].ToString();
                        score.Memory = obj["memoryscore"].ToString();
                        score.Graphics = obj["graphicsscore"].ToString();
                        score.Disk = obj["Diskscore"].ToString();
                        foreach (PropertyData fullPropData in obj.Properties)
                        {
                            // FullInformation starts as null, and string concatenation treats null as
                            // empty. Lines from every instance accumulate as "Name : Value", each
                            // ending in a newline.
                            score.FullInformation += fullPropData.Name + " : " + fullPropData.Value + "\n";
                        }
                    }
                    return score;
                }
            }
            else
            {
                throw new System.InvalidOperationException("Must be running Windows Vista or Windows 7");
            }
        }
        /// <summary>
        /// Private so that instances are only created through GetSummary.
        /// </summary>
        private WinSATSummary()
        {
        }
    }
}
