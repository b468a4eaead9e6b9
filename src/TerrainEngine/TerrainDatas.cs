/*
 * Holds the voxel Type and Volume bytes of one terrain block as a table of per-chunk arrays. The
 * arrays are created on demand and recycled through a pooled Allocator shared by every block with
 * the same voxels-per-chunk count. Init must run before any access: it stores the
 * TerrainInformation, computes the block's world voxel origin, and creates the chunk table and
 * allocator. The voxel accessors split a block-local coordinate into a chunk index and an index
 * inside that chunk, both x-major with z varying fastest, and read an unallocated chunk as zeros.
 * Volumes are stored as bytes and exposed as floats from 0 to 2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TerrainEngine;

namespace TerrainEngine
{
    /// <summary>
    /// あるチャンクのtypeやvolumeのデータを持っておくクラス
    /// </summary>
    public sealed class TerrainDatas
    {
        /// <summary>
        /// 最大値
        /// </summary>
        public const byte MaxVolume = 255;

        /// <summary>
        /// Upper bound of the float volume range. The setters clamp to [0, MaxFloat], which
        /// FloatToByte maps onto 0..255.
        /// </summary>
        public const float MaxFloat = 2f;

        /// <summary>
        /// Byte-to-float scale: 255 reads back as 2.0 and 127 as about 0.996.
        /// </summary>
        public const float ByteToFloat = 2f / 255f;//0.007843138f;
        /// <summary>
        /// Float-to-byte scale. The byte cast truncates the product, so 1.0 becomes 127 rather than
        /// 128.
        /// </summary>
        public const float FloatToByte = 255f / 2f;//127.5f;

        /// <summary>
        /// typeやvolumeのデータの3次元配列　配列数はチャンク数の容積分
        /// </summary>
        private ByteData[][] Datas;

        /// <summary>
        /// Cleared to null by Clear. Being volatile, every read and write of the reference goes to
        /// memory rather than a cached copy.
        /// </summary>
        public volatile object VolatileUserData;

        public TerrainInformation Information;
        /// <summary>
        /// Arbitrary per-block attachments keyed by any object. GetCustomData uses the Type itself
        /// as the key.
        /// </summary>
        private readonly Dictionary<object, object> _userdata = new Dictionary<object, object>(16);
        /// <summary>
        /// Shared pool for this block's chunk arrays, assigned once in InitImpl.
        /// </summary>
        private Allocator _allocator;

        /// <summary>
        /// 識別ID
        /// </summary>
        public ushort UID;

        public VectorI3 Coordinates;

        /// <summary>
        /// 左下のblockに対するオフセット
        /// </summary>
        public VectorI3 WorldVoxel;

        public TerrainDatas() { }


        ////////////////////
        // public stuff
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public const int kChunkDataOffsetUp = 16;

        /////////////

        public static int CoordToAddress(int x, int y, int z, int sizex, int sizey, int sizez)
        {
            // x-major layout: z varies fastest, then y, then x, so sizex is not needed. Example
            // with sizes 16,16,16: (1,2,3) maps to 3 + 2*16 + 16*16*1 = 291.
            return z + y * sizez + sizey * sizez * x;
        }

        public static int CoordToAddress(int x, int y, int z, VectorI3 size)
        {
            return z + y * size.z + size.y * size.z * x;
        }
        
        public static int CoordToAddress(VectorI3 coorinate, VectorI3 dimensions)
        {
            return coorinate.z + coorinate.y * dimensions.z + dimensions.y * dimensions.z * coorinate.x;
        }

        /// <summary>
        /// Same formula as CoordToAddress, applied to chunk coordinates within a block.
        /// </summary>
        public static int GetChunkDataIndex(VectorI3 coorinate, VectorI3 dimensions)
        {
            return coorinate.z + coorinate.y * dimensions.z + dimensions.y * dimensions.z * coorinate.x;
        }

        public static int GetChunkDataIndex(int x, int y, int z, VectorI3 dimensions)
        {
            return z + y * dimensions.z + dimensions.y * dimensions.z * x;
        }

        /// <summary>
        /// Inverse of CoordToAddress. Example with dims 16,16,16: 291 gives x = 291/256 = 1,
        /// remainder 35, y = 35/16 = 2, z = 35%16 = 3.
        /// </summary>
        public static VectorI3 AddressToCoord(int address, VectorI3 dims)
        {
            VectorI3 tmp = new VectorI3();
            tmp.x = address / (dims.y * dims.z);
            int m = address - tmp.x*dims.y*dims.z;
            tmp.y = m / dims.z;
            tmp.z = m % dims.z;

            return tmp;
        }

        /// <summary>
        /// Strides between neighbouring entries in the CoordToAddress layout: a step in x moves y*z
        /// entries, a step in y moves z entries, and a step in z moves one.
        /// </summary>
        public static void GetOffsets(VectorI3 dimensions, out int offsetRight, out int offsetUp, out int offsetForward)
        {
            offsetRight = dimensions.y * dimensions.z;
            offsetUp = dimensions.z;
            offsetForward = 1;
        }

        public int ChunkDataOffsetUp
        {
            get { return kChunkDataOffsetUp; }
        }

        /////////////

        /// <summary>
        /// Gets the number of voxel in the X dimension.
        /// </summary>
        public int VoxelCountX
        {
            get { return Information.VoxelCountX; }
        }

        /// <summary>
        /// Gets the number of voxel in the Y dimension.
        /// </summary>
        public int VoxelCountY
        {
            get { return Information.VoxelCountY; }
        }

        /// <summary>
        /// Gets the number of voxel in the Z dimension.
        /// </summary>
        public int VoxelCountZ
        {
            get { return Information.VoxelCountZ; }
        }
        ////////////////////
        // public stuff
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="Informations"></param>
        /// <param name="Position"></param>
        public void Init(TerrainInformation Informations, VectorI3 Position)
        {
            // Init may be called again on a reused instance. Information, Coordinates and
            // WorldVoxel are overwritten, while InitImpl keeps an existing allocator and chunk
            // table.
            this.Information = Informations;
            this.Coordinates = Position;

            //ワールドのvoxel原点を計算
            WorldVoxel.x = Position.x * Informations.VoxelCountX;
            // The origin is the block position times the voxel count per axis; for example,
            // position (2,0,1) with 128 voxels per axis gives (256,0,128).
            WorldVoxel.y = Position.y * Informations.VoxelCountY;
            WorldVoxel.z = Position.z * Informations.VoxelCountZ;

            InitImpl(Informations, Position);
        }

        /// <summary>
        /// このチャンクにDataIdに対応した値を持っているかどうか
        /// </summary>
        /// <param name="DataId"></param>
        /// <returns></returns>
        public bool HasData(int DataId)
        {
            // True once an array is stored at DataId, whether through SetData, a setter or
            // GetChunkDataOrAllocate.
            return !(Datas[DataId] == null);
        }

        public void SetData(int DataId, ByteData[] data)
        {
            // Replaces the reference only; an array previously stored here is not handed back to
            // the allocator.
            Datas[DataId] = data;
        }

        public ByteData[] GetChunkData(int chunkId)
        {
            return Datas[chunkId];
        }

        public ByteData[] GetChunkDataOrAllocate(int chunkId)
        {
            // Takes an array from the pool and stores it on first use; later calls return that
            // same array.
            return Datas[chunkId] ?? (Datas[chunkId] = _allocator.Allocate());
        }

        /// <summary>
        /// 引数で指定したチャンク内のvoxel座標がチャンク外にあるかどうか
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool IsValid(int x, int y, int z)
        {
            // The bounds are the block's voxel counts. The accessors below do no such check
            // themselves.
            if (x >= VoxelCountX || x < 0 || y >= VoxelCountY || y < 0 || z >= VoxelCountZ || z < 0) return false;
            return true;
        }

        /// <summary>
        /// 指定した座標のType IDとvolumeデータを取る
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="Type"></param>
        /// <param name="Volume"></param>
        /// <returns></returns>
        public byte GetByteAndFloat(int x, int y, int z, ref byte Type, ref float Volume)
        {
            //まずは該当chunkの配列要素
            int a = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            // The chunk index divides each coordinate by the voxels per chunk. Example with 16
            // voxels per chunk and 8 chunks per axis: (20,5,40) is chunk 1*64 + 0*8 + 2 = 66. An
            // unallocated chunk reads as Type 0 and Volume 0.
            if (Datas[a] == null)
            {
                Volume = 0f;
                Type = (byte)0;
                return 0;
            }
            else
            {
                //次にchunkの中の該当voxel座標
                ByteData[] d1 = Datas[a];
                //ここからその座標のtype idとvolume値がゲットできる
                a = x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ;
                // Inside the chunk, the remainders index the array in the same x-major order.
                // (20,5,40) leaves (4,5,8), giving 4*256 + 5*16 + 8 = 1112.
                Type = d1[a].Type;
                // Volume is scaled to 0..2 through ByteToFloat; the return value repeats the Type.
                Volume = d1[a].Volume * ByteToFloat;

                return Type;
            }
        }

        /// <summary>
        /// Return the dimensions of the terrain in floats
        /// </summary>
        /// <returns></returns>
        public Vector3 Size()
        {
            // Voxel counts of the whole block, as floats.
            return new Vector3(Information.VoxelCountX, Information.VoxelCountY, Information.VoxelCountZ);
        }

        public void Clear()
        {
            // Order of steps: the volatile reference is dropped, chunk arrays are released, then
            // each ICustomTerrainData in _userdata is cleared. The entries themselves stay in the
            // dictionary.
            VolatileUserData = null;
            ClearImpl();

            foreach (var component in _userdata)
            {
                var asCustomData = component.Value as ICustomTerrainData;
                if (asCustomData != null)
                {
                    asCustomData.Clear();
                }
            }
        }

        /// <summary>
        /// 指定したチャンク内のローカル座標にData配列の要素の値をセットする
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="Data"></param>
        public void Set(int x, int y, int z, byte[, ,] Data)
        {
            // Copies a 3D array of type ids with its [0,0,0] corner placed at (x,y,z). Zero
            // entries are skipped, leaving the voxels there unchanged, and each copied voxel gets
            // volume 1.0, stored as 127.
            for (int m = 0; m < Data.GetLength(0); ++m)
            {
                for (int n = 0; n < Data.GetLength(1); ++n)
                {
                    for (int o = 0; o < Data.GetLength(2); ++o)
                    {
                        if (Data[m, n, o] != 0)
                        {
                            SetByte(m + x, n + y, o + z, Data[m, n, o]);
                            SetFloat(m + x, n + y, o + z, 1.0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指定した座標のtypeデータを取る
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public byte GetByte(int x, int y, int z)
        {
            // Same two-level addressing as GetByteAndFloat; an unallocated chunk reads as 0.
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            if (Datas[chunkIndex] == null)
            {
                return 0;
            }

            return Datas[chunkIndex][x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ].Type;
        }

        /// <summary>
        /// 指定した座標のvolumeデータを取る
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public float GetFloat(int x, int y, int z)
        {
            // Same addressing; the byte is scaled to 0..2 on return.
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            if (Datas[chunkIndex] == null)
            {
                return (float)0;
            }

            return Datas[chunkIndex][x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ].Volume * ByteToFloat;
        }

        /// <summary>
        /// 指定した座標のtypeデータをセットする
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="Value"></param>
        public void SetByte(int x, int y, int z, byte Value)
        {
            //該当chunk配列のインデックス
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            // A missing chunk array is allocated only for a nonzero type, since an unallocated
            // chunk already reads as type 0.
            ByteData[] data = Datas[chunkIndex];
            if (data == null)
            {
                // NOTE: don't initialise the type data only - an empty type (0) data with a non-empty volume (!=0)
                // suggests a computation error elsewhere.
                if (Value == 0) return;
                Datas[chunkIndex] = data = _allocator.Allocate();
            }

            //chunk内部のtype idセット
            Datas[chunkIndex][x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ].Type = Value;
        }

        /// <summary>
        /// 指定した座標のvolumeデータをセットする
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="Value"></param>
        public void SetFloat(int x, int y, int z, float Value)
        {
            //該当chunk配列のインデックス
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            // Writing exactly 0 into an unallocated chunk returns without allocating.
            ByteData[] data = Datas[chunkIndex];
            if (data == null)
            {
                // NOTE: don't initialise the type data only - an empty type (0) data with a non-empty volume (!=0)
                // suggests a computation error elsewhere.
                if (Value == 0) return;
                Datas[chunkIndex] = data = _allocator.Allocate();
            }

            // Clamped to [0, 2] before scaling. So 2.0 or more stores 255, and the truncating cast
            // stores 63 for 0.5.
            Value = Mathf.Clamp(Value, 0f, MaxFloat);

            Datas[chunkIndex][x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ].Volume = (byte)(Value*FloatToByte);
        }

        /// <summary>
        /// 指定した座標のtypeとvolumeデータをセットする
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="Type"></param>
        /// <param name="Value"></param>
        public void SetByteAndFloat(int x, int y, int z, byte Type, float Value)
        {
            //該当chunk配列のインデックス
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            // Allocation is skipped only when both the type and the volume are zero.
            ByteData[] data = Datas[chunkIndex];
            if (data == null)
            {
                // NOTE: don't initialise the type data only - an empty type (0) data with a non-empty volume (!=0)
                // suggests a computation error elsewhere.
                if (Value == 0 && Type == 0) return;
                Datas[chunkIndex] = data = _allocator.Allocate();
            }

            Value = Mathf.Clamp(Value, 0f, MaxFloat);

            //chunk内部のtype idセット
            Datas[chunkIndex][x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ].Set(Type, (byte)(Value*FloatToByte));
        }

        /// <summary>
        /// 指定した座標に指定した最低値以上のvolume値があるかどうか
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="MinVolume"></param>
        /// <returns></returns>
        public bool HasVolume(int x, int y, int z, float MinVolume)
        {
            int chunkIndex = x / Information.VoxelPerChunkX * Information.ChunkCountY * Information.ChunkCountZ + y / Information.VoxelPerChunkY * Information.ChunkCountZ + z / Information.VoxelPerChunkZ;

            if (Datas[chunkIndex] == null)
            {
                return false;
            }

            int index = x % Information.VoxelPerChunkX * Information.VoxelPerChunkY * Information.VoxelPerChunkZ + y % Information.VoxelPerChunkY * Information.VoxelPerChunkZ + z % Information.VoxelPerChunkZ;


            // Type 0 counts as no volume, whatever the stored Volume byte holds.
            if (Datas[chunkIndex][index].Type == 0)
            {
                return false;
            }

            // Same scaling as ByteToFloat, so a MinVolume of 0 passes for any voxel with a nonzero
            // type.
            if (Datas[chunkIndex][index].Volume / (float)255 * 2f < MinVolume)
            {
                return false;
            }

            return true;
        }

        public VectorI3 GetWorldVoxel()
        {
            return WorldVoxel;
        }

        public TerrainInformation GetInformation()
        {
            return Information;
        }

        /// <summary>
        /// 引数で指定されたローカル座標をTerrainブロック原点に対する原点とした座標に変換して返す
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public int GetWorldVoxelX(int x)
        {
            // Converts a block-local coordinate to a world voxel coordinate by adding the origin
            // computed in Init.
            return WorldVoxel.x + x;
        }

        /// <summary>
        /// 引数で指定されたローカル座標をTerrainブロック原点に対する原点とした座標に変換して返す
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public int GetWorldVoxelY(int y)
        {
            return WorldVoxel.y + y;
        }

        /// <summary>
        /// 引数で指定されたローカル座標をTerrainブロック原点に対する原点とした座標に変換して返す
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public int GetWorldVoxelZ(int z)
        {
            return WorldVoxel.z + z;
        }

        public void SetUserData(object key, object Data)
        {
            // Overwrites any value already stored under key.
            _userdata[key] = Data;
        }

        public void RemoveUserData(object key)
        {
            _userdata.Remove(key);
        }

        public T GetUserData<T>(object key)
        {
            object value = null;
            // A missing key leaves value null. Casting null to a reference or nullable T yields
            // null, while a non-nullable value type T throws.
            _userdata.TryGetValue(key, out value);

            return (T)value;
        }

        public T GetCustomData<T>()
        {
            // Keyed by typeof(T), so each block holds at most one custom data object per type.
            return GetUserData<T>(typeof (T));
        }

        ////////////////////
        // alloc
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private static IntMap<Allocator> _allocators = new IntMap<Allocator>(2);

        public Allocator GetAllocator()
        {
            return _allocator;
        }

        /// <summary>
        /// Pool of chunk arrays of one fixed length; the stack is only touched while the spin lock
        /// is held.
        /// </summary>
        public class Allocator
        {
            public readonly int VoxelsPerChunk;
            private Spinlock _lock = Spinlock.INITILIZER;

            /// <summary>
            /// Last in, first out: the most recently freed array is handed out first.
            /// </summary>
            private readonly Stack<ByteData[]> VoxelDataPool = new Stack<ByteData[]>();

            public Allocator(int voxels)
            {
                VoxelsPerChunk = voxels;
            }

            /// <summary>
            /// The lock covers only the pop. When the pool is empty, a new zeroed array is created
            /// outside the lock.
            /// </summary>
            public ByteData[] Allocate()
            {
                ByteData[] res = null;
                _lock.Acquire();
                if (VoxelDataPool.Count > 0)
                {
                    res = VoxelDataPool.Pop();
                }
                _lock.Release();

                return res ?? (new ByteData[VoxelsPerChunk]);
            }

            /// <summary>
            /// Zeroes every element before pooling, so a later Allocate sees the same contents as a
            /// fresh array.
            /// </summary>
            public void ClearAndFree(ByteData[] voxelArray)
            {
                Array.Clear(voxelArray, 0, voxelArray.Length);
                
                _lock.Acquire();
                VoxelDataPool.Push(voxelArray);
                _lock.Release();
            }

            /// <summary>
            /// Pools the array without clearing it, so a later Allocate may return it with its old
            /// voxel values.
            /// </summary>
            public void Free(ByteData[] voxelArray)
            {
                _lock.Acquire();
                VoxelDataPool.Push(voxelArray);
                _lock.Release();
            }

            /// <summary>
            /// Returns one Allocator per voxels-per-chunk value, shared by every caller that asks
            /// for that size. The C# lock makes find-and-create a single step, so concurrent
            /// callers get the same instance.
            /// </summary>
            public static Allocator GetShared(int voxelsInChunk)
            {
                lock (_allocators)
                {
                    var index = _allocators.FindOrCreateDefault(voxelsInChunk);

                    // A slot without an Allocator gets one here; later calls for this size return
                    // it.
                    if (_allocators.Entries[index].Value == null)
                    {
                        _allocators.Entries[index].Value = new Allocator(voxelsInChunk);
                    }

                    return _allocators.Entries[index].Value;
                }
            }
        }
        ////////////////////
        // implementation
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        void InitImpl(TerrainInformation Information, VectorI3 Position)
        {
            //allocator
            if (_allocator == null)
            {
                // Kept across re-Init, so the pooled array length is fixed by the first
                // TerrainInformation seen.
                _allocator = Allocator.GetShared(Information.VoxelsPerChunk.size);
            }

            if (Datas == null)
            {
                // One slot per chunk, each null until that chunk is written or allocated.
                Datas = new ByteData[Information.ChunkCount][];
            }
        }

        void ClearImpl()
        {
            // Requires Init to have run, since Datas is created there.
            for (int i = 0; i < Datas.Length; ++i)
            {
                if (Datas[i] == null) continue;
                // Arrays go back zeroed, so pooled arrays keep looking like fresh ones to
                // Allocate.
                _allocator.ClearAndFree(Datas[i]);
                Datas[i] = null;
            }
        }
    }
}
