/*
 * Holds a grid of doubles with its spatial properties, plus a byte form for data-contract
 * serialization. Only Properties and ZipData are data members, so Data travels only after
 * CompressData packs it into ZipData. The receiver must call DecompressData and assign the result
 * to Data itself, since DecompressData does not set it.
 */
using System.Linq;
using System.IO;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Engine.Common
{
    [DataContract]
    public class SpatialMatrix
    {
        private byte[] _zipData;
        private double[,] _data;

        public SpatialMatrix()
        {
        }
        /// <summary>
        /// Создает матрицу без пространственных свойства
        /// </summary>
        public SpatialMatrix(int sizeX, int sizeY)
        {
            // Data is indexed [row, column], that is [y, x]. This constructor leaves Properties
            // null, while CompressData and DecompressData take their sizes from Properties.
            Data = new double[sizeY,sizeX];
        }

        /// <summary>
        /// Создает матрицу
        /// </summary>
        public SpatialMatrix(double xmin, double ymin, double xmax, double ymax, int sizeX, int sizeY)
        {
            Properties = new SpatialMatrixProperties(xmin, ymin, xmax, ymax, sizeX, sizeY);
            Data = new double[sizeY,sizeX];
        }

        public void CompressData()
        {
            byte[] zipData = writeToBinaryStream();
            ZipData = zipData;
        }

        public double[,] DecompressData()
        {
            return readFromBinaryStream(ZipData);
        }
        
        /// <summary>
        /// Записывает матрицу данных в бинарный массив
        /// </summary>
        private byte[] writeToBinaryStream()
        {
            // Writes rows in order, each value as an 8-byte little-endian double through
            // BinaryWriter, with no further encoding; a 256 by 256 matrix gives 524,288 bytes.
            // Sizes come from Properties, not from Data's bounds.
            using (var memStr = new MemoryStream())
            {
                using (var binWriter = new BinaryWriter(memStr))
                {
                    for (int i = 0; i < this.Properties.SizeY; i++)
                        for (int j = 0; j < this.Properties.SizeX; j++)
                            binWriter.Write(this.Data[i, j]);
                }

                return memStr.ToArray();
            }
        }

        /// <summary>
        /// Возвращает матрицу данных, прочитанную из бинарного массива
        /// </summary>
        /// <param name="_data">Бинарный массив</param>
        private double[,] readFromBinaryStream(byte[] _data)
        {
            var result = new double[this.Properties.SizeY, this.Properties.SizeX];

            using (var str = new MemoryStream(_data))
            {
                using (var rdr = new BinaryReader(str))
                {
                    // If the bytes hold fewer values than SizeX × SizeY, the exception is
                    // swallowed, reading stops, and the remaining cells stay 0.
                    try
                    {
                        for (int i = 0; i < this.Properties.SizeY; i++)
                            for (int j = 0; j < this.Properties.SizeX; j++)
                                result[i, j] = rdr.ReadDouble();
                    }
                    catch
                    {
                    }
                    rdr.Close();
                }
            }
            return result;
        }
        
        [DataMember]
        public SpatialMatrixProperties Properties { get; set; }

        [DataMember]
        public byte[] ZipData
        {
            get { return _zipData; }
            set { _zipData = value; }
        }
        
        public double[,] Data
        {
            get { return _data; }
            set { _data = value; }
        }

    }
}
