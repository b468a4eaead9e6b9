/*
 * Rewrites two lines of a text file in place. It reads every line into a list and records the
 * index of the last line containing EquipLinkTranslation and the last containing
 * EquipLinkRotEuler. It replaces those two lines with field elements holding the given position or
 * rotation, then writes every line back to the same path.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class CItemOffset : MonoBehaviour
{
    /// <summary>
    /// Indices of the last lines matched for each marker; they persist as fields between calls.
    /// </summary>
    private int PosIndexVal;
    private int RotIndexVal;
    private string line;
    
    List<string> MyList = new List<string>();

    
    public void ReadMyXml(string path, float Px,float Py, float Pz ,float Rx, float Ry, float Rz )
    {
        StreamReader read = new StreamReader(path);

        // Lines are collected in a field list, which is cleared first so each call holds
        // only the current file before writing.
        MyList.Clear();
        while ((line = read.ReadLine()) != null)
        {
            MyList.Add(line);
        }
        read.Close();
        for (int i = 0; i < MyList.Count; i++)
        {
            if (MyList[i].Contains("EquipLinkTranslation"))
            {
                PosIndexVal = i;
            }
            if (MyList[i].Contains("EquipLinkRotEuler"))
            {
                RotIndexVal = i;
            }
        }
        // Numbers use the invariant culture so the decimal separator is always a dot, e.g. Px 1.5
        // gives "1.5" and not "1,5"; values are space-separated and the line keeps a four-space
        // indent.
        MyList[PosIndexVal] = "    <field name=\"EquipLinkTranslation\">" + Px.ToString(CultureInfo.InvariantCulture) + " " + Py.ToString(CultureInfo.InvariantCulture) + " " + Pz.ToString(CultureInfo.InvariantCulture) + "</field>" ;
        MyList[RotIndexVal] = "    <field name=\"EquipLinkRotEuler\">" + Rx.ToString(CultureInfo.InvariantCulture) + " " + Ry.ToString(CultureInfo.InvariantCulture) + " " + Rz.ToString(CultureInfo.InvariantCulture) + "</field>" ;

        // The reader is already closed, and opening this writer truncates the file before all
        // lines are written back.
        StreamWriter write = new StreamWriter(path);
        
        for (int i  = 0; i < MyList.Count; i++)
        {
            write.WriteLine(MyList[i]);
        }
        write.Close();
        Debug.Log("Xml Done");
    }
}
