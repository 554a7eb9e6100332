/*
 * Models a hydrological station on a river, optionally attached to a dam, with its position, flow
 * measurements and bank marks. Eleven of its double properties store into private fields and call
 * the base class's OnPropertyChanged with their own name on every set, even when the value is
 * unchanged. The remaining properties are plain auto-properties that make no such call. The
 * constructor defaults the coordinate system to 4326.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Cylevo.CS3.Model.Common;


namespace Cylevo.CS3.Model.Waterworks
{
    [Table("HydrologicalStation")]
    public class HydrologicalStation : NotifyPropertyChangedBase
    {
        /// <summary>
        /// 4326 is the EPSG code for WGS 84, used here as the default coordinate system.
        /// </summary>
        private const int WGS_84 = 4326;
	
        public HydrologicalStation()
        {
            // A new instance starts with CoordinateSystemId at 0, so this branch runs on every
            // construction and sets 4326. An assignment made after construction, such as an object
            // initializer or a value loaded from storage, replaces it.
            if (CoordinateSystemId == 0)
            {
                CoordinateSystemId = WGS_84;
            }
        }
		
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
		
        [Required]
        [MaxLength(250)]
        public string Name { get; set; }
		
        [Required]
        [MaxLength(250)]
        public string River { get; set; }
		
	public int AreaId { get; set; }
		
	/// <summary>
	/// Nullable here, while Dam.AddresserObjectId is a plain int.
	/// </summary>
	public int? AddresserObjectId { get; set; }
		
        private double _latitude;
        public double Latitude { 
            get {
                return _latitude;
            }
	
            set {
                _latitude = value; 
                // The string passed is the property's own name, so renaming the property means
                // updating this literal too.
                OnPropertyChanged("Latitude");
            }
        }
		
        private double _longitude;
        public double Longitude { 
            get {
                return _longitude;
            }
	
            set {
                _longitude = value; 
                OnPropertyChanged("Longitude");
            }
        }

        /// <summary>
        /// Not a notifying property, so changes made here, including the constructor's default,
        /// make no OnPropertyChanged call.
        /// </summary>
        public int CoordinateSystemId { get; set; }

        private double _waterLevel;
        public double WaterLevel { 
            get {
                return _waterLevel;
            }
	
            set {
                _waterLevel = value; 
                OnPropertyChanged("WaterLevel");
            }
        }

        private double _depth;
        public double Depth { 
            get {
                return _depth;
            }
	
            set {
                _depth = value; 
                OnPropertyChanged("Depth");
            }
        }

        private double _waterStreamWidth;
        public double WaterStreamWidth { 
            get {
                return _waterStreamWidth;
            }
	
            set {
                _waterStreamWidth = value; 
                OnPropertyChanged("WaterStreamWidth");
            }
        }

        private double _velocity;
        public double Velocity { 
            get {
                return _velocity;
            }
	
            set {
                _velocity = value; 
                OnPropertyChanged("Velocity");
            }
        }

        /// <summary>
        /// These three are nullable and plain, so they make no OnPropertyChanged call, while the
        /// notifying doubles are non-nullable and default to 0.
        /// </summary>
        public double? BottomLevel { get; set; }

        public double? LowestWaterLevel { get; set; }

        public double? WaterFlow { get; set; }

        private double _roughnessFactor;
        public double RoughnessFactor { 
            get {
                return _roughnessFactor;
            }
	
            set {
                _roughnessFactor = value; 
                OnPropertyChanged("RoughnessFactor");
            }
        }

        private double _leftBankFirstHorisontalMark;
        public double LeftBankFirstHorisontalMark { 
            get {
                return _leftBankFirstHorisontalMark;
            }
	
            set {
                _leftBankFirstHorisontalMark = value; 
                OnPropertyChanged("LeftBankFirstHorisontalMark");
            }
        }	

        private double _leftBankFirstHorisontalAxisRiverDistance;
        public double LeftBankFirstHorisontalAxisRiverDistance { 
            get {
                return _leftBankFirstHorisontalAxisRiverDistance;
            }
	
            set {
                _leftBankFirstHorisontalAxisRiverDistance = value; 
                OnPropertyChanged("LeftBankFirstHorisontalAxisRiverDistance");
            }
        }	

        private double _rightBankFirstHorisontalMark;
        public double RightBankFirstHorisontalMark { 
            get {
                return _rightBankFirstHorisontalMark;
            }
	
            set {
                _rightBankFirstHorisontalMark = value; 
                OnPropertyChanged("RightBankFirstHorisontalMark");
            }
        }	

        private double _rightBankFirstHorisontalAxisRiverDistance;
        public double RightBankFirstHorisontalAxisRiverDistance { 
            get {
                return _rightBankFirstHorisontalAxisRiverDistance;
            }
	
            set {
                _rightBankFirstHorisontalAxisRiverDistance = value; 
                OnPropertyChanged("RightBankFirstHorisontalAxisRiverDistance");
            }
        }
        /// <summary>
        /// Virtual reference to the owning dam; Dam.HydrologicalStations is the other side of the
        /// link.
        /// </summary>
        public virtual Dam Dam { get; set; }
    }
}
