/*
 * Holds the editor's grid settings and a mode that forces building-friendly grids while building
 * materials are selected. When BuildingGridMode turns on, it saves the editor's coordinate system,
 * vertical mode, translation grid and rotation grid as bytes and then forces fixed values. When it
 * turns off, it restores those bytes. Each grid class writes its enabled flag followed by its
 * floats and reads them back in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands;
using ylands.persistence;

namespace ylands.scripts
{
    public class BuildingGridMode
    {
        private GenesysEditor _editor;
        private bool _enabled;
        /// <summary>
        /// Snapshot taken on enabling and read on disabling: two bytes, then the translation grid,
        /// then the rotation grid.
        /// </summary>
        private byte[] _storedState;
        private bool _disabledWithKey;

        public BuildingGridMode(GenesysEditor editor)
        {
            this._editor = editor;
        }

        /// <summary>
        /// When set, enabling is refused; disabling still works.
        /// </summary>
        public bool DisabledWithKey { set { this._disabledWithKey = value; } }

        public bool Enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                // For an unchanged value or a refused enable, no new snapshot is taken, so the
                // stored one stays valid for the next disable.
                if (_enabled == value) return;
                if (value && _disabledWithKey) return;

                this._enabled = value;

                if (this._enabled)
                {
                    var bd = new BinarySerializer();
                    bd.Write((byte) _editor.SelectionWidgetCoordinateSystem);
                    bd.Write((byte) _editor.CurrentVerticalMode);
                    _editor.TranslationGrid.Serialize(bd);
                    _editor.RotationGrid.Serialize(bd);
                    this._storedState = bd.Bytes;
                    // Forces world coordinates, sea-level vertical mode, a 0.375 step on all three
                    // axes and 90-degree rotation steps.
                    _editor.SelectionWidgetCoordinateSystem = CoordinateSystem.World;
                    _editor.CurrentVerticalMode = VerticalMode.SeaLevel;
                    _editor.TranslationGrid.Enabled = true;
                    _editor.TranslationGrid.Size = 0.375f;
                    _editor.RotationGrid.Enabled = true;
                    _editor.RotationGrid.Angle = 90f;
                }
                else
                {
                    // Reads in the same order as written above. The grids are replaced by new
                    // objects, with 3 passed as the version.
                    var bd = new BinaryDeserializer(this._storedState, 0);
                    _editor.SelectionWidgetCoordinateSystem = (CoordinateSystem) bd.ReadByte();
                    _editor.CurrentVerticalMode = (VerticalMode) bd.ReadByte();
                    _editor.TranslationGrid = TranslationGrid.Deserialize(bd, 3);
                    _editor.RotationGrid = RotationGrid.Deserialize(bd, 3);
                }

                // The editor is told of each real change, in either direction.
                _editor.OnForcedGridBuildingModeChanged(this._enabled);
            }
        }

        /// <summary>
        /// set grid building mode to the state in which the selection will be ie building mat will be selected => grid mode on
        /// </summary>
        /// <param name="newSelection"></param>
        internal void UpdateBuildingModeFromSelection(List<IEditorObject> newSelection)
        {
            // Becomes true once any entity of any selected object is a building material; the
            // break only leaves the inner loop. An empty selection turns the mode off.
            bool isBuildingSelected = false;
            foreach (var editorObject in newSelection)
            {
                foreach (var entity in editorObject.Entities())
                {
                    
                    if (ItemUtils.IsBuildingMat(entity.Prototype))
                    {
                        isBuildingSelected = true;
                        break;
                    }
                }
            }
            Enabled = isBuildingSelected;
        }
    }

    public class ScaleGrid
    {
        private bool enabled;
        private float size;

        public ScaleGrid(float size)
        {
            this.enabled = false;
            this.size = size;
        }

        public float Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                Debug.Log("Scale grid enabled: " + this.enabled);
            }
        }

        /// <summary>
        /// Writes the flag, then the size; Deserialize reads them in that order.
        /// </summary>
        public void Serialize(BinarySerializer bs)
        {
            bs.Write(this.enabled);
            bs.Write(this.size);
        }

        public static ScaleGrid Deserialize(BinaryDeserializer bd, int genesysVersion)
        {
            // The constructor's 0 is overwritten by the stored values.
            var sg = new ScaleGrid(0f);
            sg.enabled = bd.ReadBool();
            sg.size = bd.ReadFloat();
            return sg;
        }
    }

    public class RotationGrid
    {
        private bool enabled;
        private float angle;

        /// <summary>
        /// The argument becomes the starting angle; the grid starts disabled.
        /// </summary>
        public RotationGrid(float size)
        {
            this.enabled = false;
            this.angle = size;
        }

        public float Angle
        {
            get { return this.angle; }
            set { this.angle = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                Debug.Log("Rotation grid enabled: " + this.enabled);
            }
        }

        /// <summary>
        /// Writes the flag, then the angle, matching the order Deserialize reads.
        /// </summary>
        public void Serialize(BinarySerializer bs)
        {
            bs.Write(this.enabled);
            bs.Write(this.angle);
        }

        public static RotationGrid Deserialize(BinaryDeserializer bd, int genesysVersion)
        {
            var sg = new RotationGrid(0f);
            sg.enabled = bd.ReadBool();
            sg.angle = bd.ReadFloat();
            return sg;
        }
    }

    public class TranslationGrid
    {
        private bool enabled;
        private float x;
        private float y;
        private float z;

        public TranslationGrid(float size)
        {
            this.enabled = false;
            this.x = size;
            this.y = size;
            this.z = size;
        }

        public float X
        {
            get { return this.x; }
            set { this.x = value; }
        }

        public float Y
        {
            get { return this.y; }
            set { this.y = value; }
        }

        public float Z
        {
            get { return this.z; }
            set { this.z = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                Debug.Log("Translation grid enabled: " + this.enabled);
            }
        }

        /// <summary>
        /// Reading returns X only, while writing sets all three axes; for example, Size = 0.375
        /// gives X, Y and Z of 0.375.
        /// </summary>
        public float Size
        {
            get { return this.x; }
            set
            {
                this.x = value;
                this.y = value;
                this.z = value;
            }
        }

        /// <summary>
        /// Writes the flag, then X, Y and Z, in the order Deserialize reads them.
        /// </summary>
        public void Serialize(BinarySerializer bs)
        {
            bs.Write(this.enabled);
            bs.Write(this.x);
            bs.Write(this.y);
            bs.Write(this.z);
        }

        public static TranslationGrid Deserialize(BinaryDeserializer bd, int genesysVersion)
        {
            var sg = new TranslationGrid(0f);
            sg.enabled = bd.ReadBool();
            sg.x = bd.ReadFloat();
            sg.y = bd.ReadFloat();
            sg.z = bd.ReadFloat();
            return sg;
        }
    }
}
