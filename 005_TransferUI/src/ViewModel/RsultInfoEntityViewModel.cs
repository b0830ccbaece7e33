/*
 * Holds the progress event name, result type and remark of one result entry. Each setter stores
 * the value and then raises OnPropertyChanged from ViewModelBase, so bound views refresh.
 */
namespace TransferUI.ViewModel
{
    public class RsultInfoEntityViewModel:ViewModelBase
    {
        private string _progressEventName;

        public string ProgressEventName
        {
            get { return _progressEventName; }
            set
            {
                _progressEventName = value;
                // The string passed must match the property name exactly, or bindings to this
                // property won't update.
                this.OnPropertyChanged("ProgressEventName");
            }
        }

        private string _resultType;

        public string ResultType
        {
            get { return _resultType; }
            set
            {
                _resultType = value;
                this.OnPropertyChanged("ResultType");
            }
        }

        private string _resultRemark;

        public string ResultRemark
        {
            get { return _resultRemark; }
            set
            {
                _resultRemark = value;
                this.OnPropertyChanged("ResultRemark");
            }
        }
    }
}
