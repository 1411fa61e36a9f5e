/*
 * Carries builder settings, and the data-list flag starts out true.
 */
namespace TempManage.Builder
{
    public  class BuilderOptions
    {
        public bool IsShowDataList { get; set; }

        public BuilderOptions()
        {
            IsShowDataList = true;
        }
    }
}
