namespace Obbevo.Security
{

    /// <summary>
    /// Crypto utility for the floorplan team
    /// </summary>
    public class FloorPlanCrypto
    {
        /// <summary>
        /// Encrypt a string using Triple DES using a Floorplan team key
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string TripleDESEncrypt(string data)
        {
            return Crypto.TripleDESEncrypt(data, CryptoKeyType.FloorPlan);
        }

        /// <summary>
        /// Decrypt a string using Triple DES using a Floorplan team key
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string TripleDESDecrypt(string data)
        {
            return Crypto.TripleDESDecrypt(data, CryptoKeyType.FloorPlan);
        }
    }
}
