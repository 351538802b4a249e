/*
 * Holds one sort setting for a report card: a drill-down order type, a Field string and a sort
 * direction, all freely settable with no checks.
 */
using Kingdee.K3.Mobile.Live.Core.Enums;
using System;

namespace Kingdee.K3.Mobile.Live.WebApi.ServicesStub.RequestParamas
{
    public class ReportCardOrder
    {
        /// <summary>
        /// 设置"升序"或者“降序”的类型
        /// </summary>
        public LiveEnums.DrillDownOrderType Key { get; set; }

        public String Field { get; set; }

        /// <summary>
        /// 设置降序或者升序
        /// </summary>
        public LiveEnums.SortDerection OrderDirection { get; set; }
    }
}
