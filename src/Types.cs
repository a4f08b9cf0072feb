/*
 * Holds the enums the model code shares: property kinds, flags for a property's special
 * sub-values, and the numeric error codes ModelHandler stores in VpmsError.Code. Plain selectors
 * for documents, numbers and review modes sit alongside them.
 */
using System;

namespace Rentador.Vpms
{
    public enum PropertyType
    {
        InputOnly = 1 << 0,
        Compute = 1 << 1,
        /// <summary>
        /// Choice includes the InputOnly bit, so it is 5 and Any is 7. The enum carries no Flags
        /// attribute, though ModelHandler combines InputOnly | Compute into 3.
        /// </summary>
        Choice = 1 << 0 | 1 << 2,
        Any = InputOnly | Compute | Choice
    }

    /// <summary>
    /// Each member is one bit, so a property with a default and a status is Default | Status, value
    /// 6.
    /// </summary>
    [Flags]
    public enum SpecialProperties
    {
        Nothing = 0,            //Not Special
        Choice = 1 << 0,        //Has Choice
        Default = 1 << 1,       //Has Default
        Status = 1 << 2,        //Has Status
        Index = 1 << 3,         //Has Index
        CheckOwn = 1 << 4,      //Has CheckOwn
    }

    public enum ParameterDirection { Input, Output, InputOutput }

    public enum SignatureType { OnlyAgent, AgentAndClient }

    public enum Corporation { Rentador, Quanerex, LorvaDex }

    public enum OfferAttachmentDocumentType 
    { 
        Offer, 
        Authorization, 
        OfferAndAuthorization, 
        PreliminaryAuthorization,
        SaleContract,
        StatePage,
        CascoBonusCert,
        KgfbBonusMalusCert,
        ReviewPhoto,
        ReviewReport
    }

    [Serializable]
    public enum SzimaDocumentTypeEnum 
    { 
        ContractPdf, 
        OfferPdf, 
        OfferMailPdf, 
        InformMailPdf,
        NevsorXls, 
        NevjegyzekXls, 
        ArchivePdf,
        OnlineInfoPdf
    }

    public enum VpmsErrorCode
    {
        None = 0,
        OpenModel = 1001,
        Compute = 1002,
        UndefinedModelValue = 1003,
        SetValue = 1004,
        UndefinedError = 1099
    }

    public enum SerialNumberType
    {
        OfferNumber,
        Archive,
        VirtualCheque
    }

    public enum ReviewMode
    {
        NoReview,
        PartnerReview,
        CallerReview,
        BrokerReview
    }
}
