using System;


namespace Jalrelix.Utility
{
    public enum LISPTokenTypeEnum
    {        
        Identifier,
        String,        
        Number,
        OpenParenthesis,
        CloseParenthesis,        
    }
}
