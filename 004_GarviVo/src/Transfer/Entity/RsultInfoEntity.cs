/*
 * Holds the outcome of one progress event: its name, result type, reason text and formatting
 * arguments.
 */
using System;
using GarviVo.CommonEnum;

namespace GarviVo.Transfer.Entity
{
    public class RsultInfoEntity
    {
        public string ProgressEventName { get; set; }
        public ResultTypeEnum ResultType { get; set; }
        public string ReasonText { get; set; }
        public Object[] FormatArgument{get;set;}
    }
}
