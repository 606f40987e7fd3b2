/*
 * Members start at 1, so the default value 0 matches no member.
 */
namespace sydeTro.RevitPlugin.Model.Entities
{
    public enum SupportedEntityAttachmentType
    {
        #region RVT
        Rvt =1,
        #endregion RVT

        #region RFA
        Rfa =2,
        #endregion RFA
    }
}
