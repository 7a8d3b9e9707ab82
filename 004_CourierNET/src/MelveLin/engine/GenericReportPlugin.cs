using System;
using System.Collections.Generic;
using System.Xml;
using MelveLin.GUI;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>Форма отчета: по имени файла описания отчета (reports/имя) спрашивает параметры и показывает результат</summary>
    public interface IReportForm : IDisposable
    {
        string reportName { get; set; }
        bool showReport(string[] parameters);
    }

    /// <summary>Форма выбора отчета из списка; null - отказ от выбора</summary>
    public interface IReportParamsForm : IDisposable
    {
        GenericReportPlugin.ReportInfo chooseReport(List<GenericReportPlugin.ReportInfo> reports);
    }

    /// <summary>
    /// Действие "Отчеты": список отчетов из reports/reports.xml (Report@Title, Form - класс формы отчета, Rdl - файл описания
    /// в каталоге reports); выбранный отчет показывает своя форма (IReportForm).
    /// </summary>
    public abstract class GenericReportPlugin : IActionPlugin
    {
        public const string REPORTS_LIST = "reports/reports.xml";

        public class ReportInfo
        {
            public string Title, Form, Rdl;
            public override string ToString() { return Title; }
        }

        protected abstract IReportParamsForm createReportParamsForm();

        public bool execute(GenericArmEngine engine, string parameter)
        {
            List<ReportInfo> reports = getReports();
            ReportInfo rep;
            using (IReportParamsForm f = createReportParamsForm())
                rep = f.chooseReport(reports);
            return rep != null && showReport(rep);
        }

        public static List<ReportInfo> getReports()
        {
            List<ReportInfo> res = new List<ReportInfo>();
            XmlDocument doc = new XmlDocument();
            doc.Load(REPORTS_LIST);
            foreach (XmlNode n in doc.SelectNodes("/Reports/Report"))
                res.Add(new ReportInfo
                {
                    Title = XmlUtil.getAttrValue(n, "Title"),
                    Form = XmlUtil.getAttrValue(n, "Form"),
                    Rdl = XmlUtil.getAttrValue(n, "Rdl")
                });
            return res;
        }

        /// <summary>Создает форму отчета (класс ищется во всех загруженных сборках) и показывает отчет</summary>
        public static bool showReport(ReportInfo rep)
        {
            Type t = null;
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = a.GetType(rep.Form)) != null) break;
            if (t == null || !typeof(IReportForm).IsAssignableFrom(t))
            {
                GenericArmGUI.getInstance()?.showWarningMessage("Форма отчета " + rep.Form + " не найдена", null);
                return false;
            }
            using (IReportForm form = (IReportForm)Activator.CreateInstance(t))
            {
                form.reportName = rep.Rdl;
                return form.showReport(new string[0]);
            }
        }
    }
}
