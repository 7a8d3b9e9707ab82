using System;
using System.Collections.Generic;
using CourierPluginBank.util;
using CourierPluginStandard.standard_plugins;
using Courier.NET.DB;
using Courier.NET.engine;
using com.rennefen.mns.formatchecker.intf;

namespace CourierPluginBank.plugins
{
    /// <summary>
    /// Импорт банковской гарантии (ФТСБГ Гарантия) из XML-файла: разбор и проверка по схеме BankGarantFileParser,
    /// при ошибках - окно результатов проверки и вопрос об импорте с ошибками (документ остается черновиком).
    /// </summary>
    [CourierDocPlugin]
    public class ImportFTSBGDocPlugin : StandardImportDocPlugin
    {
        protected BankGarantFileParser parser = new BankGarantFileParser();

        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Гарантия";
        }

        public override bool isAvailableForAbonent(CourierAbonent abn, out string errorMessage)
        {
            errorMessage = "";
            return abn.type == CourierAbonent.ABN_TYPE_FTS_CLIENT;
        }

        // получатель гарантии - таможня (как у созданной в форме, CreateFTSBGDocPlugin.getRecipientId)
        protected override string getTargetAbonentsQuery()
        {
            return base.getTargetAbonentsQuery() + " AND ABN_TYPE='" + CourierAbonent.ABN_TYPE_FTS_SERVER + "'";
        }

        public override string getFileDialogFilter()
        {
            return "Банковские гарантии (*.xml)|*.xml|Любые файлы|*.*";
        }

        protected override string getFormTitle()
        {
            return "Импорт банковской гарантии";
        }

        protected override bool parseAndCheck(string filename)
        {
            List<IMNSFormatError> errs = parser.checkFile1(filename, content);
            docChecked = errs.Count == 0;
            return docChecked || askToIgnoreErrors(errs, content, filename);
        }

        // гарантия сохраняет свой идентификатор (ИдДокум), как и созданная в форме: по нему ФТС ссылается на нее в решении
        protected override void initDocument(string fname, bool docChecked)
        {
            base.initDocument(fname, docChecked);
            if (parser.IdDoc != "") document.GUID = parser.IdDoc;
        }

        protected override string generateDescription()
        {
            return "Банковская гарантия " + parser.GarantNumber;
        }
    }
}
