/*
 * Describes one roughness coefficient together with the matching channel descriptions for lowland
 * rivers, alpine rivers and floodplains. It also supplies a shared static catalogue of ten such
 * entries, ordered by rising Value from 0.020 to 0.20. Each setter stores its field and raises
 * PropertyChanged with the property name, so entries can be bound and edited in a UI. The
 * catalogue is a single instance for the whole process, so any addition, removal or edit made
 * through it is seen by every reader.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace Cylevo.CS3.Model.Flood.Freshet {
    public class RiverbedRoughness : INotifyPropertyChanged {
        #region свойства 

        private double _value;
        private string _lowlandRiversName;
        private string _alpineRiversName;
        private string _floodplainsName;

        /// <summary>
        /// Built by a static field initializer when the class is first used; each object
        /// initializer runs the setters, which raise PropertyChanged, but no handler is attached at
        /// that point. One row holds one Value shared by three descriptions, so choosing a Value
        /// fixes the lowland, alpine and floodplain texts together.
        /// </summary>
        public static readonly ObservableCollection<RiverbedRoughness> RiverbedRoughnesses = new ObservableCollection<RiverbedRoughness>() {
                new RiverbedRoughness() {
                    // A "-" marks a column with no description for that Value, as in the first
                    // row's alpine and floodplain texts and the last row's lowland text, so
                    // listing one column by itself yields placeholder entries there.
                    LowlandRiversName = "Прямолинейные русла канализированных рек в плотных грунтах с тонким слоем илистых отложений",
                    AlpineRiversName = "-",
                    FloodplainsName = "-",
                    Value =0.020},
                new RiverbedRoughness() {
                    LowlandRiversName = "Естественные земляные русла в благоприятных условиях, чистые, прямые, со спокойным течением",
                    AlpineRiversName = "Искусственные отводы русел, высеченные в скале",
                    FloodplainsName = "Ровная чистая пойма с низкой травой без сельскохозяйственного использования",
                    Value = 0.025},
                new RiverbedRoughness() {
                    LowlandRiversName = "Гравийно-галечные русла в тех же условиях",
                    AlpineRiversName = "Гравийно-галечные русла в благоприятных условиях (чистые, прямые). J = 0,8‰ - 1,0‰",
                    FloodplainsName ="Ровная пойма под пашней без посевов и пастбищем с низкой травой",
                    Value = 0.030},
                new RiverbedRoughness() {
                    LowlandRiversName = "Сравнительно чистые русла постоянных водотоков с некоторыми неправильностями в направлениях струй, неровностями дна и берегов и влечением донных наносов",
                    AlpineRiversName = "Земляные русла периодических водотоков (сухих логов) в благоприятных условиях. Правильные хорошо разработанные галечные русла в нижнем течении. J = 0,8‰ - 1,0‰",
                    FloodplainsName = "Ровная пойма, занятая зрелыми полевыми культурами, пастбищем с высокой травой и вырубками без побегов, небольшое количество староречий и мелких просек",
                    Value = 0.040},
                new RiverbedRoughness() {
                    LowlandRiversName = "Значительно засоренные русла больших и средних рек, частично заросшие или каменистые, с неспокойным течением. Чистые русла периодических водотоков",
                    AlpineRiversName = "Значительно засоренные каменистые русла с бурным течением. Периодические водотоки с крупногалечным покрытием ложа. J = 7‰-15‰",
                    FloodplainsName = "Пойма, поросшая редким кустарником и деревьями (весной без листвы), изрезанная староречьями",
                    Value = 0.050},
                new RiverbedRoughness() {
                    LowlandRiversName = "Скалистые русла больших и средних рек. Русла периодических водотоков, засоренные и заросшие",
                    AlpineRiversName = "Галечно-валунные русла с бурным течением. Засоренные периодические водотоки. J = 15‰ - 20‰",
                    FloodplainsName = "Пойма под редким кустарником и деревьями с листвой или вырубками с развивающейся порослью",
                    Value = 0.065},
                 new RiverbedRoughness() {
                    LowlandRiversName = "Речные русла, значительно заросшие, с промоинами и неровностями дна и берегов",
                    AlpineRiversName = "Валунные русла в средней и верхней частях бассейна и периодические водотоки с бурным течением и взволнованной водной поверхностью. J = 50‰ - 90‰",
                    FloodplainsName = "Поймы, покрытые кустарником средней и большой густоты (весной без листвы)",
                    Value = 0.080},
                new RiverbedRoughness() {
                    LowlandRiversName = "Русла рек, сильно заросшие, загроможденные стволами деревьев и валунами",
                    AlpineRiversName = "Русла водопадного типа преимущественно в верховьях с крупновалунным ложем и бурным течением. J = 90‰ -200‰",
                    FloodplainsName = "Поймы, занятые лесом при уровне ниже ветвей и кустарником средней и большой густоты с листвой",
                    Value = 0.100},
                new RiverbedRoughness() {
                    LowlandRiversName = "Реки болотного типа (заросли, кочки, во многих местах почти стоячая вода)",
                    AlpineRiversName = "Русла с завалами из валунов и обломков скал и валунами. J = 90‰ - 200‰",
                    FloodplainsName = "Поймы, покрытые лесом при затоплении ветвей и густым ивняком",
                    Value = 0.140},
                new RiverbedRoughness() {
                    LowlandRiversName = "-",
                    AlpineRiversName = "Русла с завалами из валунов и обломков скал",
                    FloodplainsName = "Глухие, сплошь заросшие, труднопроходимые поймы таежного типа",
                    Value = 0.20}
            };
        /// <summary>
        /// Declared without the nullable marker, yet it is still null until a handler subscribes;
        /// OnPropertyChanged guards against this with the null-conditional call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Receives the explicit nameof from each setter; CallerMemberName would otherwise fill in
        /// the name of the calling member.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Any double is accepted; the catalogue values are positive and ascending, but nothing
        /// enforces order or uniqueness when Value is edited or new entries are added.
        /// </summary>
        public double Value {
            get {
                return _value;
            }
            set {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        /// <summary>
        /// On an instance created outside the catalogue, the three name properties stay null until
        /// set; the catalogue assigns all three for every row.
        /// </summary>
        public string LowlandRiversName {
            get {
                return _lowlandRiversName;
            }
            set {
                _lowlandRiversName = value;
                OnPropertyChanged(nameof(LowlandRiversName));
            }
        }
        /// <summary>
        /// Many alpine texts end with a J range in per-mille units, kept as part of the display
        /// string rather than as a separate number.
        /// </summary>
        public string AlpineRiversName {
            get {
                return _alpineRiversName;
            }
            set {
                _alpineRiversName = value;
                OnPropertyChanged(nameof(AlpineRiversName));
            }
        }
        public string FloodplainsName {
            get {
                return _floodplainsName;
            }
            set {
                _floodplainsName = value;
                OnPropertyChanged(nameof(FloodplainsName));
            }
        }
        #endregion 
    }
}
