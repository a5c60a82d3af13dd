using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// Hides its object once the Session holds its flag.
    /// </summary>
    public class SaveDataToObj : MonoBehaviour
    {
        public string savetag;

        public void DataSet()
        {
            if (Session.GetBool(savetag)) { gameObject.SetActive(false); }
        }
    }
}
