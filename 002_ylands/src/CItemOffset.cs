using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CItemOffset : MonoBehaviour
{
    private int PosIndexVal;
    private int RotIndexVal;
    private string line;
    
    List<string> MyList = new List<string>();

    
    /// <summary>
    /// Rewrites the last lines mentioning the equip link translation and rotation with new values,
    /// replacing them whole with fixed indentation.
    /// </summary>
    public void ReadMyXml(string path, float Px,float Py, float Pz ,float Rx, float Ry, float Rz )
    {
        StreamReader read = new StreamReader(path);

        // Lines accumulate in a field list, so a second call appends the file again before
        // writing.
        while ((line = read.ReadLine()) != null)
        {
            MyList.Add(line);
        }
        read.Close();
        for (int i = 0; i < MyList.Count; i++)
        {
            if (MyList[i].Contains("EquipLinkTranslation"))
            {
                // If no line matches, index 0 is overwritten.
                PosIndexVal = i;
            }
            if (MyList[i].Contains("EquipLinkRotEuler"))
            {
                RotIndexVal = i;
            }
        }
        MyList[PosIndexVal] = "    <field name=\"EquipLinkTranslation\">" + Px.ToString() + " " + Py.ToString() + " " + Pz.ToString() + "</field>" ;
        MyList[RotIndexVal] = "    <field name=\"EquipLinkRotEuler\">" + Rx.ToString() + " " + Ry.ToString() + " " + Rz.ToString() + "</field>" ;

        StreamWriter write = new StreamWriter(path);
        
        for (int i  = 0; i < MyList.Count; i++)
        {
            write.WriteLine(MyList[i]);
        }
        write.Close();
        Debug.Log("Xml Done");
    }
}
