-- =============================================================================
-- 販売管理 データベース定義（SQL Server）
--
-- 空のデータベースに一度だけ流す。表と列は、プログラムの SQL が読み書きするものだけ。
-- ・番号（～NO、～CD）と区分（～div）は int、日付は datetime、文字は nvarchar。
-- ・金額・単価は money。回収検索は残高の文字列を "0.0000" と比べ、"1,234" 形式の金額文字列と
--   金額の合計を UNION でまとめる。領収書は CONVERT(varchar, 金額, 1) で 3 桁区切りにする。
-- ・cdate（作成）、udate（更新）は GETDATE()。ddate は削除日時で、NULL が有効な行。
-- ・主キーは、プログラムが行を探し更新するキー。登録時の重複（エラー 2627）もこれで検出する。
-- ・識別子の大文字小文字はコードの中で揃っていない（b_Bundle と b_bundle など）ため、
--   大文字小文字を区別しない照合順序（Japanese_CI_AS など）のデータベースに作る。
-- =============================================================================

-- -----------------------------------------------------------------------------
-- マスタ
-- -----------------------------------------------------------------------------

-- 得意先（請求先を兼ねる。claimclientCD = clientCD なら自社請求）
CREATE TABLE m_client (
    clientCD          int           NOT NULL,
    clientNO          int           NULL,
    clientname        nvarchar(100) NULL,
    clientshortname   nvarchar(100) NULL,
    kanaclientname    nvarchar(100) NULL,
    post              nvarchar(20)  NULL,
    adr1              nvarchar(200) NULL,
    adr2              nvarchar(200) NULL,
    tel               nvarchar(30)  NULL,
    FAX               nvarchar(30)  NULL,
    saleinputbiko     nvarchar(200) NULL,
    claimclientCD     int           NULL,
    cutoffdate1       int           NULL,   -- 締日（日）
    cutoffdate2       int           NULL,
    cutoffdate3       int           NULL,
    collectdate1      int           NULL,   -- 集金日（日）
    collectdate2      int           NULL,
    collectdate3      int           NULL,
    claimprintdiv     int           NULL,   -- 区分 10
    collectdiv        int           NULL,   -- 区分 12
    collectsightdiv   int           NULL,   -- 区分 13（月数）
    recieptdiv        int           NULL,   -- 区分 14
    consumptiontaxdiv int           NULL,   -- 区分 1
    taxcalcdiv        int           NULL,   -- 区分 2
    taxcalcrounddiv   int           NULL,   -- 区分 3
    cdate             datetime      NULL,
    udate             datetime      NULL,
    ddate             datetime      NULL,
    CONSTRAINT PK_m_client PRIMARY KEY (clientCD)
);
GO

-- 仕入先
CREATE TABLE m_supplier (
    supplierCD        int           NOT NULL,
    supplierNO        int           NULL,
    suppliername      nvarchar(100) NULL,
    suppliershortname nvarchar(100) NULL,
    kanasuppliername  nvarchar(100) NULL,
    post              nvarchar(20)  NULL,
    adr1              nvarchar(200) NULL,
    adr2              nvarchar(200) NULL,
    tel               nvarchar(30)  NULL,
    FAX               nvarchar(30)  NULL,
    biko              nvarchar(200) NULL,
    consumptiontaxdiv int           NULL,   -- 区分 1
    taxcalcdiv        int           NULL,   -- 区分 2
    taxcalcrounddiv   int           NULL,   -- 区分 3
    bukacd            int           NULL,   -- 区分 19
    furidiv           int           NULL,   -- 区分 15
    cdate             datetime      NULL,
    udate             datetime      NULL,
    ddate             datetime      NULL,
    CONSTRAINT PK_m_supplier PRIMARY KEY (supplierCD)
);
GO

-- 材質
CREATE TABLE m_materials (
    materialCD   int           NOT NULL,
    materialNO   int           NULL,
    materialname nvarchar(100) NULL,
    materialdiv  int           NULL,        -- 区分 6（段種）
    cdate        datetime      NULL,
    udate        datetime      NULL,
    ddate        datetime      NULL,
    CONSTRAINT PK_m_materials PRIMARY KEY (materialCD)
);
GO

-- 商品
CREATE TABLE m_item (
    itemCD        int           NOT NULL,
    itemNO        int           NULL,
    itemname      nvarchar(100) NULL,
    saleprice     money         NULL,
    materialCD    int           NULL,
    patternCD     int           NULL,       -- 区分 4
    IOdiv         int           NULL,       -- 区分 5
    length        int           NULL,
    width         int           NULL,
    height        int           NULL,
    sheetwidth    int           NULL,
    sheetstream   int           NULL,
    sheetcut      int           NULL,
    buyprice      money         NULL,
    supplierCD    int           NULL,
    buyamout      int           NULL,
    lastsaledate  datetime      NULL,
    lastorderdate datetime      NULL,
    biko          nvarchar(200) NULL,
    sbiko         nvarchar(200) NULL,
    cdate         datetime      NULL,
    udate         datetime      NULL,
    ddate         datetime      NULL,
    CONSTRAINT PK_m_item PRIMARY KEY (itemCD)
);
GO

-- 商品の得意先別売価
CREATE TABLE m_item_sale (
    itemCD          int           NOT NULL,
    saleclientCD    int           NOT NULL,
    saleamout       int           NULL,
    saleprice       money         NULL,
    pricechangedate datetime      NULL,
    lastsaledate    datetime      NULL,
    cdate           datetime      NULL,
    udate           datetime      NULL,
    ddate           datetime      NULL,
    CONSTRAINT PK_m_item_sale PRIMARY KEY (itemCD, saleclientCD)
);
GO

-- 商品の添付ファイル（製造仕様書に付ける）
CREATE TABLE m_item_file (
    itemCD   int           NOT NULL,
    fileCD   int           NOT NULL,
    filename nvarchar(200) NULL,
    filetype nvarchar(20)  NULL,
    printF   int           NULL,            -- 1 = 帳票に埋め込む、0 = ファイルを開く
    ddate    datetime      NULL,
    CONSTRAINT PK_m_item_file PRIMARY KEY (itemCD, fileCD)
);
GO

-- 計算（シート寸法の計算値。型式・寸法区分・段種ごと）
CREATE TABLE m_clac (
    calcCD    int          NOT NULL,
    patternCD int          NULL,            -- 区分 4
    IOdiv     int          NULL,            -- 区分 5
    zaidiv    int          NULL,            -- 区分 6
    valA      decimal(9,2) NULL,
    valB      decimal(9,2) NULL,
    valC      decimal(9,2) NULL,
    valD      decimal(9,2) NULL,
    valE      decimal(9,2) NULL,
    valF      decimal(9,2) NULL,
    valG      decimal(9,2) NULL,
    valH      decimal(9,2) NULL,
    valI      decimal(9,2) NULL,
    valJ      decimal(9,2) NULL,
    valL      decimal(9,2) NULL,            -- 受注入力の計算が読む（計算マスタ画面には入力欄がない）
    valM      decimal(9,2) NULL,
    valN      decimal(9,2) NULL,
    valO      decimal(9,2) NULL,
    cdate     datetime     NULL,
    udate     datetime     NULL,
    ddate     datetime     NULL,
    CONSTRAINT PK_m_clac PRIMARY KEY (calcCD)
);
GO

-- 区分（divNO = 区分の種類、divCD = コード）
CREATE TABLE m_div (
    divNO   int          NOT NULL,
    divCD   int          NOT NULL,
    divname nvarchar(50) NULL,
    ddate   datetime     NULL,
    CONSTRAINT PK_m_div PRIMARY KEY (divNO, divCD)
);
GO

-- 自社情報（設定画面。設定 LoginID の行を読む）
CREATE TABLE m_control (
    loginID     nvarchar(20)  NOT NULL,
    companyName nvarchar(100) NULL,
    post        nvarchar(20)  NULL,
    adr1        nvarchar(200) NULL,
    adr2        nvarchar(200) NULL,
    tel         nvarchar(30)  NULL,
    FAX         nvarchar(30)  NULL,
    staxrate    decimal(5,3)  NULL,         -- 消費税率（0.10 = 10%）
    tekiyo1     nvarchar(200) NULL,
    tekiyo2     nvarchar(200) NULL,
    furikomi1   nvarchar(200) NULL,
    furikomi2   nvarchar(200) NULL,
    biko1       nvarchar(200) NULL,         -- biko1、biko2、sdate は仕入入力の呼ばれない納品書処理だけが読む
    biko2       nvarchar(200) NULL,
    sdate       datetime      NULL,
    udate       datetime      NULL,
    CONSTRAINT PK_m_control PRIMARY KEY (loginID)
);
GO

-- -----------------------------------------------------------------------------
-- 伝票
-- -----------------------------------------------------------------------------

-- 受注
CREATE TABLE t_order (
    orderNO      int           NOT NULL,
    clientCD     int           NULL,
    itemCD       int           NULL,
    itemname     nvarchar(100) NULL,
    materialCD   int           NULL,
    patternCD    int           NULL,
    IOdiv        int           NULL,
    length       int           NULL,
    width        int           NULL,
    height       int           NULL,
    sheetwidth   int           NULL,
    sheetstream  int           NULL,
    sheetcut     int           NULL,
    buyprice     money         NULL,
    supplierCD   int           NULL,
    orderamout   int           NULL,
    sheetamount  int           NULL,
    price        money         NULL,
    sheetm2      decimal(18,4) NULL,
    sdate        datetime      NULL,
    biko         nvarchar(200) NULL,
    uritekiyou   nvarchar(200) NULL,
    orderdate    datetime      NULL,
    deliverydate datetime      NULL,
    kingaku      money         NULL,
    buykingaku   money         NULL,
    cdate        datetime      NULL,
    udate        datetime      NULL,
    ddate        datetime      NULL,
    CONSTRAINT PK_t_order PRIMARY KEY (orderNO)
);
GO

-- 売上（1 伝票 6 明細まで）
CREATE TABLE t_sale (
    saleNO       int           NOT NULL,
    detailsNO    int           NOT NULL,
    saledate     datetime      NULL,
    clientCD     int           NULL,
    itemCD       int           NULL,
    itemname     nvarchar(100) NULL,
    orderNO      int           NULL,
    saleamout    int           NULL,
    saleprice    money         NULL,
    total        money         NULL,
    biko         nvarchar(200) NULL,
    zentaibiko   nvarchar(200) NULL,
    length       int           NULL,        -- length、width、height、bikoz、materialtext は
    width        int           NULL,        -- 仕入入力の呼ばれない納品書処理だけが読む
    height       int           NULL,
    bikoz        nvarchar(200) NULL,
    materialtext nvarchar(100) NULL,
    sdate        datetime      NULL,        -- 処理日
    csdate       datetime      NULL,        -- 伝票の最初の処理日
    cdate        datetime      NULL,
    udate        datetime      NULL,
    ddate        datetime      NULL,
    CONSTRAINT PK_t_sale PRIMARY KEY (saleNO, detailsNO)
);
GO

-- 仕入
CREATE TABLE t_buy (
    buyNO      int           NOT NULL,
    detailsNO  int           NOT NULL,
    buydate    datetime      NULL,
    supplierCD int           NULL,
    itemCD     int           NULL,
    itemname   nvarchar(100) NULL,
    buyamout   int           NULL,
    buyprice   money         NULL,
    buytotal   money         NULL,
    biko       nvarchar(200) NULL,
    orderNO    int           NULL,
    sdate      datetime      NULL,
    csdate     datetime      NULL,
    cdate      datetime      NULL,
    udate      datetime      NULL,
    ddate      datetime      NULL,
    CONSTRAINT PK_t_buy PRIMARY KEY (buyNO, detailsNO)
);
GO

-- 入金
CREATE TABLE t_receipt (
    receiptNO   int           NOT NULL,
    detailsNO   int           NOT NULL,
    receiptdate datetime      NULL,
    claimCD     int           NULL,         -- 請求先の clientCD
    dealdiv     int           NULL,         -- 区分 16
    billno      nvarchar(30)  NULL,
    duedate     datetime      NULL,
    price       money         NULL,
    biko        nvarchar(200) NULL,
    claimserial int           NULL,         -- b_Bundle の claimserial（NULL = 請求締め前）
    sdate       datetime      NULL,
    csdate      datetime      NULL,
    cdate       datetime      NULL,
    udate       datetime      NULL,
    ddate       datetime      NULL,
    CONSTRAINT PK_t_receipt PRIMARY KEY (receiptNO, detailsNO)
);
GO

-- 出金
CREATE TABLE t_payment (
    paymentNO  int           NOT NULL,
    detailsNO  int           NOT NULL,
    paydate    datetime      NULL,
    supplierCD int           NULL,
    dealdiv    int           NULL,          -- 区分 17
    bankcd     nvarchar(30)  NULL,
    billno     nvarchar(30)  NULL,
    duedate    datetime      NULL,
    price      money         NULL,
    biko       nvarchar(200) NULL,
    sdate      datetime      NULL,
    csdate     datetime      NULL,
    cdate      datetime      NULL,
    udate      datetime      NULL,
    ddate      datetime      NULL,
    CONSTRAINT PK_t_payment PRIMARY KEY (paymentNO, detailsNO)
);
GO

-- 領収書番号（1 行だけのカウンタ。領収書発行が読んで更新する）
CREATE TABLE t_receiptno (
    receiptNO int NULL
);
GO

-- -----------------------------------------------------------------------------
-- 締め・集計（プログラムは読むだけ。回収済みの印と月次訂正だけを更新する）
-- -----------------------------------------------------------------------------

-- 請求締め（請求先ごと）
CREATE TABLE b_Bundle (
    claimclientCD int           NOT NULL,
    claimserial   int           NOT NULL,
    clientname    nvarchar(100) NULL,
    edate         datetime      NULL,       -- 期間の初日
    pdate         datetime      NULL,       -- 締日
    collectdate   datetime      NULL,       -- 回収予定日
    smonth        datetime      NULL,       -- 請求年月（月初日）
    cutoffdate    int           NULL,
    collectdiv    int           NULL,       -- 区分 12
    fbalance      money         NULL,
    bbalance      money         NULL,
    nbalance      money         NULL,
    ncash         money         NULL,
    nacheck       money         NULL,
    nTransfer     money         NULL,
    napromissor   money         NULL,
    ndiscount     money         NULL,
    noffset       money         NULL,
    nafee         money         NULL,
    nother        money         NULL,
    usales        money         NULL,
    ureturn       money         NULL,
    udiscount     money         NULL,
    unetprofit    money         NULL,
    tax           money         NULL,
    voucheramout  int           NULL,
    colleced      money         NULL,       -- 入金済み額
    collectzumif  bit           NULL,       -- 回収済み
    udate         datetime      NULL,
    ddate         datetime      NULL,
    CONSTRAINT PK_b_Bundle PRIMARY KEY (claimclientCD, claimserial)
);
GO

-- 請求書ヘッダ
CREATE TABLE t_claim_hdr (
    claimNO        int           NOT NULL,
    claimserial    int           NOT NULL,
    claimclientCD  int           NULL,
    sdate          datetime      NULL,
    bcprice        money         NULL,
    rprice         money         NULL,
    openingblance  money         NULL,
    saleprice      money         NULL,
    consumptiontax money         NULL,
    intax          money         NULL,
    cprice         money         NULL,
    ddate          datetime      NULL,
    CONSTRAINT PK_t_claim_hdr PRIMARY KEY (claimNO, claimserial)
);
GO

-- 請求書明細（detaildiv 1 = 売上、ほか = 入金）
CREATE TABLE t_claim_dtl (
    claimNO     int           NOT NULL,
    claimserial int           NOT NULL,
    claimdetail int           NOT NULL,
    detaildiv   int           NULL,
    receiptdiv  int           NULL,         -- 区分 16
    [date]      datetime      NULL,
    checkNO     nvarchar(30)  NULL,
    sname       nvarchar(100) NULL,
    saleamout   int           NULL,
    saleprice   money         NULL,
    saletotal   money         NULL,
    receipt     money         NULL,
    remainder   money         NULL,
    ddate       datetime      NULL,
    CONSTRAINT PK_t_claim_dtl PRIMARY KEY (claimNO, claimserial, claimdetail)
);
GO

-- 売上締め（得意先ごと）
CREATE TABLE c_Bundle (
    clientCD   int      NOT NULL,
    edate      datetime NULL,               -- 期間の初日
    pdate      datetime NOT NULL,           -- 締日
    cutoffdate int      NULL,
    ddate      datetime NULL,
    CONSTRAINT PK_c_Bundle PRIMARY KEY (clientCD, pdate)
);
GO

-- 請求先の月次集計
CREATE TABLE b_Monthly (
    claimclientCD int           NOT NULL,
    edate         datetime      NOT NULL,   -- 月末の締日
    pdate         datetime      NULL,       -- 前月の締日
    fbalance      money         NULL,
    nsales        money         NULL,
    ureturn       money         NULL,
    udiscount     money         NULL,
    unetprofit    money         NULL,
    tax           money         NULL,
    cash          money         NULL,
    nacheck       money         NULL,
    nTransfer     money         NULL,
    napromissor   money         NULL,
    ndiscount     money         NULL,
    noffset       money         NULL,
    nafee         money         NULL,
    nother        money         NULL,
    nbalance      money         NULL,
    ddate         datetime      NULL,
    CONSTRAINT PK_b_Monthly PRIMARY KEY (claimclientCD, edate)
);
GO

-- 得意先の月次集計
CREATE TABLE c_Monthly (
    clientCD   int           NOT NULL,
    edate      datetime      NOT NULL,      -- 月末の締日
    pdate      datetime      NULL,          -- 前月の締日
    unetprofit money         NULL,
    ddate      datetime      NULL,
    CONSTRAINT PK_c_Monthly PRIMARY KEY (clientCD, edate)
);
GO

-- 仕入先の月次集計（仕入先月次訂正が更新する）
CREATE TABLE t_buy_Monthly (
    supplierCD   int           NOT NULL,
    edate        datetime      NOT NULL,    -- 月末の締日
    suppliername nvarchar(100) NULL,
    pdate        datetime      NULL,        -- 前月の締日
    fbalance     money         NULL,
    bsales       money         NULL,
    breturn      money         NULL,
    bdiscount    money         NULL,
    bnetprofit   money         NULL,
    bbalance     money         NULL,
    tax          money         NULL,
    pcash        money         NULL,
    pacheck      money         NULL,
    pTransfer    money         NULL,
    papromissor  money         NULL,
    pdiscount    money         NULL,
    poffset      money         NULL,
    pafee        money         NULL,
    pother       money         NULL,
    nbalance     money         NULL,
    cdate        datetime      NULL,
    udate        datetime      NULL,
    ddate        datetime      NULL,
    CONSTRAINT PK_t_buy_Monthly PRIMARY KEY (supplierCD, edate)
);
GO

-- -----------------------------------------------------------------------------
-- 初期データ（どの画面も登録しないもの）
-- -----------------------------------------------------------------------------

-- 自社情報（既定の LoginID "1"。会社名などは設定画面で変える）
INSERT INTO m_control (loginID, companyName, staxrate) VALUES (N'1', N'会社名', 0.10);

-- 領収書番号のカウンタ（次の領収書は 000001）
INSERT INTO t_receiptno (receiptNO) VALUES (0);

-- 区分。コードが書き込む・判定するコードと、そのふつうの名前。
-- 区分を登録する画面はないため、足りないコードはこの形の INSERT で足す。
INSERT INTO m_div (divNO, divCD, divname) VALUES
    ( 1, 1, N'課税'),         -- 消費税区分（3 のとき売上入力で税を計算しない）
    ( 1, 3, N'非課税'),
    ( 2, 1, N'税込'),         -- 税額計算区分（1 = しない、2 = する（自動）。売上入力は 2 のとき税を計算する）
    ( 2, 2, N'税抜'),
    ( 3, 0, N'切捨て'),       -- 税端数処理区分（0〜2 は売上入力の丸め方、3 のとき税を計算しない）
    ( 3, 1, N'四捨五入'),
    ( 3, 2, N'切上げ'),
    ( 3, 3, N'なし'),
    ( 4, 0, N'A式'),          -- 型式区分（自動計算は 0 のみ）
    ( 5, 0, N'内寸法'),       -- 寸法区分
    ( 5, 1, N'外寸法'),
    ( 6, 1, N'A段'),          -- 段種（コードに現れないため仮の名前）
    ( 6, 2, N'B段'),
    ( 6, 3, N'AB段'),
    (10, 0, N'しない'),       -- 請求書発行区分
    (10, 1, N'する'),
    (12, 1, N'現金'),         -- 回収方法
    (12, 2, N'小切手'),
    (12, 3, N'振込'),
    (12, 4, N'手形'),
    (13, 0, N'当月'),         -- 回収月（コード = 締日から回収までの月数）
    (13, 1, N'翌月'),
    (13, 2, N'翌々月'),
    (14, 0, N'しない'),       -- 領収書発行区分
    (14, 1, N'する'),
    (15, 1, N'振込'),         -- 振込区分（1 のとき買掛残高一覧表の行に * を付ける）
    (16, 1, N'現金'),         -- 入金取引区分（請求締めの内訳の列の順）
    (16, 2, N'小切手'),
    (16, 3, N'振込'),
    (16, 4, N'手形'),
    (16, 5, N'値引'),
    (16, 6, N'相殺'),
    (16, 7, N'手数料'),
    (16, 8, N'その他'),
    (17, 1, N'現金'),         -- 出金取引区分（仕入先月次の内訳の列の順）
    (17, 2, N'小切手'),
    (17, 3, N'振込'),
    (17, 4, N'手形'),
    (17, 5, N'値引'),
    (17, 6, N'相殺'),
    (17, 7, N'手数料'),
    (17, 8, N'その他'),
    (19, 1, N'商品');         -- 部門区分パターン1（仕入先マスタの「商品」）
GO
