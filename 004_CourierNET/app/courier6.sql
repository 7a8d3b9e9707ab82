-- Схема БД Courier.NET (SQL Server Compact 4.0, файл courier6.sdf): таблицы, которые читает и пишет код.
-- Операторы разделены точкой с запятой и выполняются по одному через SqlCeCommand.
CREATE TABLE ABONENTS (
  ABN_ID int IDENTITY(1,1) PRIMARY KEY,
  ABN_NAME nvarchar(255) NOT NULL,
  ABN_EMAIL nvarchar(255) NOT NULL,
  ABN_IDENTIFIER nvarchar(100) NULL,
  ABN_CODE nvarchar(64) NOT NULL,
  ABN_TYPE nvarchar(64) NOT NULL,
  ABN_PARENT_ABN_ID int NULL,
  ABN_BLOCKED bit NOT NULL DEFAULT 0,
  ABN_DELETED bit NOT NULL DEFAULT 0,
  ABN_CARD_ID nvarchar(64) NULL,
  ABN_EXT_INFO ntext NULL
);
CREATE TABLE USER_ROLES (
  ROLE_ID int IDENTITY(1,1) PRIMARY KEY,
  ROLE_NAME nvarchar(100) NOT NULL,
  ROLE_DESCRIPTION nvarchar(255) NOT NULL,
  ROLE_ACTIONS ntext NOT NULL
);
CREATE TABLE USERS (
  USER_ID int IDENTITY(1,1) PRIMARY KEY,
  USER_LOGIN nvarchar(100) NOT NULL,
  USER_NAME nvarchar(255) NOT NULL,
  USER_POSITION nvarchar(255) NOT NULL,
  USER_PHONE nvarchar(64) NOT NULL,
  USER_EMAIL nvarchar(255) NOT NULL,
  USER_DELETED bit NOT NULL DEFAULT 0,
  USER_ABN_ID int NOT NULL,
  USER_ROLE_ID int NOT NULL
);
CREATE TABLE GROUPS (
  GRP_ID int IDENTITY(1,1) PRIMARY KEY,
  GRP_NAME nvarchar(255) NULL,
  GRP_ABN_TYPE nvarchar(64) NULL,
  GRP_ALLOWED_DOCTYPES ntext NULL
);
CREATE TABLE USERS_GROUPS (
  UG_ID int IDENTITY(1,1) PRIMARY KEY,
  UG_USER_ID int NOT NULL,
  UG_GROUP_ID int NOT NULL
);
CREATE TABLE CERTIFICATES (
  CERT_ID int IDENTITY(1,1) PRIMARY KEY,
  CERT_USER_ID int NULL,
  CERT_SIGN_STAMP nvarchar(100) NULL,
  CERT_CRYPT_FLAG bit NOT NULL DEFAULT 0,
  CERT_SIGN_RIGHTS int NOT NULL DEFAULT 0,
  CERT_SIGN_FIO nvarchar(255) NULL,
  CERT_START_DATE datetime NOT NULL,
  CERT_END_DATE datetime NOT NULL,
  CERT_COMPANY nvarchar(255) NULL,
  CERT_EMAIL nvarchar(255) NULL,
  CERT_POSITION nvarchar(64) NULL,
  CERT_FILE image NULL,
  CERT_REVOKE_DATE datetime NULL
);
CREATE TABLE DOC_TYPES (
  DT_ID int IDENTITY(1,1) PRIMARY KEY,
  DT_TYPE nvarchar(100) NULL,
  DT_DESCRIPTION nvarchar(255) NULL,
  DT_CODE nvarchar(64) NULL,
  DT_VERSION nvarchar(64) NULL
);
CREATE TABLE DOCS (
  DOC_ID int IDENTITY(1,1) PRIMARY KEY,
  DOC_REL_DOC_ID int NULL,
  DOC_ORIG_REL_DOC_ID int NULL,
  DOC_FILENAME nvarchar(255) NULL,
  DOC_DESCRIPTION nvarchar(255) NULL,
  DOC_CREATE_DATE datetime NULL,
  DOC_LAST_EDITED_DATE datetime NULL,
  DOC_SIGN_DATE datetime NULL,
  DOC_TRANSFER_DATE datetime NULL,
  DOC_SENDER_ABN_ID int NOT NULL,
  DOC_RECIPIENT_ABN_ID int NOT NULL,
  DOC_CONFIRM_DATE datetime NULL,
  DOC_STATE nvarchar(64) NULL,
  DOC_EXT_STATE nvarchar(64) NULL,
  DOC_ARCHIVED bit NOT NULL DEFAULT 0,
  DOC_PURGED bit NOT NULL DEFAULT 0,
  DOC_TYPE_ID int NOT NULL,
  DOC_INCOMING bit NOT NULL DEFAULT 0,
  DOC_HAS_ATTACHMENT bit NOT NULL DEFAULT 0,
  DOC_GUID nvarchar(64) NULL,
  DOC_SERVICE_MSG bit NOT NULL DEFAULT 0,
  DOC_GROUP_ID int NOT NULL DEFAULT 0
);
CREATE TABLE DOC_CONTENT (
  DC_ID int IDENTITY(1,1) PRIMARY KEY,
  DC_DOC_ID int NOT NULL,
  DC_XML ntext NULL
);
CREATE TABLE DOC_ATTACHMENTS (
  ATT_ID int IDENTITY(1,1) PRIMARY KEY,
  ATT_DOC_ID int NOT NULL,
  ATT_FILENAME nvarchar(255) NULL,
  ATT_SIZE bigint NOT NULL DEFAULT 0,
  ATT_GUID nvarchar(64) NULL,
  ATT_DOC_TYPE nvarchar(100) NULL
);
CREATE TABLE DOC_SIGNATURES (
  DS_ID int IDENTITY(1,1) PRIMARY KEY,
  DS_DOC_ID int NOT NULL,
  DS_REL_DOC_ID int NULL,
  DS_ATT_ID int NULL,
  DS_CERT_THUMB nvarchar(100) NULL,
  DS_FIO nvarchar(255) NULL,
  DS_FLAGS int NOT NULL DEFAULT 0,
  DS_FILE image NULL
);
CREATE TABLE DOC_HEADERS (
  HEADER_ID int IDENTITY(1,1) PRIMARY KEY,
  HEADER_DOC_ID int NOT NULL,
  HEADER_NAME nvarchar(100) NOT NULL,
  HEADER_VALUE nvarchar(255) NOT NULL
);
CREATE TABLE DOC_HISTORY (
  DH_ID int IDENTITY(1,1) PRIMARY KEY,
  DH_DOC_ID int NOT NULL,
  DH_REL_DOC_ID int NULL,
  DH_DATE datetime NOT NULL DEFAULT GETDATE(),
  DH_TYPE nvarchar(64) NOT NULL,
  DH_COMMENT nvarchar(4000) NOT NULL,
  DH_ALERT_LEVEL nvarchar(16) NOT NULL,
  DH_USER_ID int NOT NULL
);
CREATE TABLE DOC_BLOCKINGS (
  BLK_ID int IDENTITY(1,1) PRIMARY KEY,
  BLK_DOC_ID int NOT NULL,
  BLK_USER_ID int NOT NULL,
  BLK_TIME datetime NOT NULL,
  BLK_OPERATION nvarchar(64) NOT NULL
);
CREATE TABLE ABN_BLOCKINGS (
  ABLK_ID int IDENTITY(1,1) PRIMARY KEY,
  ABLK_ABN_ID int NOT NULL,
  ABLK_USER_ID int NOT NULL,
  ABLK_TIME datetime NOT NULL,
  ABLK_OPERATION nvarchar(64) NOT NULL
);
CREATE TABLE CLIENT_LICENSES (
  CL_ID int IDENTITY(1,1) PRIMARY KEY,
  CL_START datetime NOT NULL,
  CL_END datetime NOT NULL,
  CL_FILENAME nvarchar(255) NOT NULL,
  CL_FILE image NOT NULL
);
CREATE TABLE REFERENCE (
  REF_ID int IDENTITY(1,1) PRIMARY KEY,
  REF_CATEGORY nvarchar(100) NOT NULL,
  REF_KEY nvarchar(255) NOT NULL,
  REF_VALUE nvarchar(4000) NULL,
  REF_VAL2 nvarchar(4000) NULL,
  REF_VAL3 nvarchar(4000) NULL,
  REF_VAL4 nvarchar(4000) NULL
);
CREATE TABLE FILESTORE (
  FILE_DOC_ID int NOT NULL,
  FILE_FILENAME nvarchar(255) NOT NULL,
  FILE_CONTENT image NULL,
  FILE_COMPRESSED bit NOT NULL DEFAULT 0
);
CREATE TABLE UPDATES (
  UPD_VERSION nvarchar(32) NOT NULL,
  UPD_FILENAME nvarchar(255) NOT NULL,
  UPD_FILE image NULL,
  UPD_MD5 nvarchar(64) NULL
);
-- Блокировки: документ и действие в учетной записи захватываются одной строкой (повторная вставка отвергается)
CREATE UNIQUE INDEX UX_DOC_BLOCKINGS ON DOC_BLOCKINGS (BLK_DOC_ID);
CREATE UNIQUE INDEX UX_ABN_BLOCKINGS ON ABN_BLOCKINGS (ABLK_ABN_ID, ABLK_OPERATION);

-- Типы абонентов: наименование, категория, название поля кода (категория ABN_TYPE в config/references.xml)
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'НП', 'Налогоплательщик', 'ФНС', 'ИНН');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'НО', 'Налоговый орган', 'ФНС', 'Код НО');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'СОЭД', 'Спецоператор', 'СОЭД', 'Код');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'Страхователь', 'Страхователь', 'ПФР', 'Рег. номер');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'ПФР', 'Отделение СФР (ПФР)', 'ПФР', 'Код');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'Респондент', 'Респондент', 'Росстат', 'ОКПО');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'ТОГС', 'Орган статистики', 'Росстат', 'Код');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'КлиентФСС', 'Страхователь ФСС', 'ФСС', 'Рег. номер');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'ФСС', 'Отделение СФР (ФСС)', 'ФСС', 'Код');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'ФТСКлиент', 'Банк (ФТС)', 'ФТС', 'ИНН');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3) VALUES ('ABN_TYPE', 'ФТС', 'Таможенный орган', 'ФТС', 'Код');
-- Справочники формы банковской гарантии (категории в config/references.xml)
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ТаможенныеОрганы', '10000000', 'ФТС России', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ТаможенныеОрганы', '10100000', 'Центральное таможенное управление', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ТаможенныеОрганы', '10200000', 'Северо-Западное таможенное управление', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ВидОбязат', '200000', 'Генеральное обеспечение исполнения обязанности по уплате таможенных платежей', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ВидОбязат', '060100', 'Обеспечение уплаты таможенных платежей при таможенном транзите', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ВидОбязат', '080100', 'Обязательства импортера об использовании приобретенных акцизных марок в соответствии с их назначением', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ВидОбязат', '080200', 'Обязательства организации об использовании акцизных марок в соответствии с их назначением', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('Гражданство', '643', 'Россия', 'RU');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('Гражданство', '112', 'Беларусь', 'BY');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('Гражданство', '398', 'Казахстан', 'KZ');
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ДокУЛ', '21', 'Паспорт гражданина Российской Федерации', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('ДокУЛ', '10', 'Паспорт иностранного гражданина', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('КодЯзыка', 'RU', 'Русский', NULL);
INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2) VALUES ('КодЯзыка', 'E', 'Английский', NULL);

-- Начальные данные новой БД: роли, незаполненная локальная организация и пользователь sa, под которым программа входит в БД SQLCE;
-- пустой код организации при запуске ведет к мастеру учетной записи (WELCOME_WIZARD).
INSERT INTO USER_ROLES (ROLE_NAME, ROLE_DESCRIPTION, ROLE_ACTIONS) VALUES ('Администратор', 'Все полномочия', 'ADMIN');
INSERT INTO USER_ROLES (ROLE_NAME, ROLE_DESCRIPTION, ROLE_ACTIONS) VALUES ('Без прав', 'Вход в программу запрещен', '');
INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('Новая организация', '', '', 'НП');
INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('sa', 'Администратор', '', '', '', 1, 1);
-- общая группа доступа: в ней документ по умолчанию (CourierDocument, DOC_GROUP_ID=1) и ответы на него
INSERT INTO GROUPS (GRP_NAME, GRP_ABN_TYPE, GRP_ALLOWED_DOCTYPES) VALUES ('Общая', '', '');
