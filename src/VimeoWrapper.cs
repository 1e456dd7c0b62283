/*
 * Defines the wrapper's shared types: the public managed callback delegate and its internal unsafe
 * counterpart, the upload-state and privacy enums, the error codes, and the selectors for
 * information queries and network checks.
 */
using System;





namespace VimeoWrapper
{
    public enum enumPrivacySettings
    {
        /// <summary>
        /// The values are explicit, so ANYONE is 0, NOBODY 1 and MYCONTACT 2 whatever order the
        /// members are written in.
        /// </summary>
        VIMEO_PRIVACY_MYCONTACT = 2,
        VIMEO_PRIVACY_NOBODY = 1,
        VIMEO_PRIVACY_ANYONE = 0
    }

    /// <summary>
    /// States rise from INITIAL 0 through BEGIN 1 and UPLOADING 2 to FINISH 3, with ERROR set apart
    /// as 4.
    /// </summary>
    public enum enumVABCM_STATE
    { 
        eVACBM_VIDEOUPLOAD_ERROR =4,        
        eVACBM_VIDEOUPLOAD_FINISH =3,
        eVACBM_VIDEOUPLOAD_UPLOADING= 2,
        eVACBM_VIDEOUPLOAD_BEGIN=1,
        eVACBM_VIDEOUPLOAD_INITIAL=0
    }

    /* 
     * Define be used callback CLR interface
     * Only has one function: VimeoAgentCallback. like PostMessage
     * internal delegate is called to transfer message between unmanage to managed code.
     * like message notification callback.
     */
    public delegate Int32 VimeoAgentCallback(VimeoAgentCallbackMessage message);
    
    /// <summary>
    /// Both parameters are raw pointers, a message struct and an instance pointer, so the delegate
    /// is declared unsafe and the assembly must be built with unsafe code allowed.
    /// </summary>
    internal unsafe delegate Int32 VimeoAgentCallbackFromModule(CVimeoAgentCallBackMessage* pVACBMsg, void* vpCBInst);
    /*
     * Error code returned by VimeoWrapper
     */
    public enum enumVimeoErrorCodes
    {
        /// <summary>
        /// Codes fall into bands: -9100 to -9999 for general API and network failures, -9013 to
        /// -9018 for video upload, -9008 to -9012 for the upload file, and -9000 to -9007 for
        /// setup, with eVUEC_OK alone at 0.
        /// </summary>
        eVUEC_UNDEFINITION_ERROR = -9999,    
        eVUEC_APIUNDEFINITION_ERROR = -9400,
        eVUEC_INTERNET_EXCEPTION=-9300,
        eVUEC_APIHANDLE_FAILED = -9200,
        eVUEC_APISETUP_FAILED = -9100,
        
        eVUEC_UPLOADVIDEO_USERNOTLOGIN = -9018,
        eVUEC_UPLOADVIDEO_URLINVALID= -9017,
        eVUEC_UPLOADVIDEO_SERVERREPLYFAILED =-9016,
        eVUEC_UPLOADVIDEO_FROCETERMINATE=-9015,
        eVUEC_UPLOADVIDEO_PROPERTYNOTCREATE =-9014,
        eVUEC_UPLOADVIDEO_PROPERTYINVALID=-9013,
        
        eVUEC_UPLOADFILE_EXCEEDREMAININGSIZE = -9012,
        eVUEC_UPLOADFILE_EMPTY=-9011,
        eVUEC_UPLOADFILE_GETSIZEFAILED=-9010,
        eVUEC_UPLOADFILE_HANDLEINVALID=-9009,
        eVUEC_UPLOADFILE_PATHNOTEXIST =-9008,
        
        eVUEC_EXECUTE_VIMEOUPLOADING =-9007,
        eVUEC_AUTHENTICATION_UNAPPROVED =-9006,
        eVUEC_RESPONSEFORMAT_INACCURATE=-9005,  
        eVUEC_UPLOADENGINE_UNINITIAL = -9004,
        eVUEC_CREAREUPLOADENGINE_FAILED = -9003,                         
        eVUEC_UPLOADKEY_EMPTY=-9002,
        eVUEC_UPLOADSERVERINFO_INVALID = -9001,
        eVUEC_IMPORTPARAMETER_INVALID = -9000,
        eVUEC_OK = 0
    };

    public enum enumVimeoQueryInfoItem
    {
        VIMEO_QUERY_USERID = 0,
        VIMEO_QUERY_USERNAME = 1,
    };
    public enum enumVimeoCheckNetworkMethod
    {
        /// <summary>
        /// The members are numbered from 0 like the other selector enums.
        /// </summary>
        ConnectedState= 0,
        WinSock =1
    };
}
