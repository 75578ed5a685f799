-- CydeRexHq: the ChainStore headquarters database
CREATE TABLE StoreConfig (
  StoreId smallint NOT NULL PRIMARY KEY,
  StoreName nvarchar(100),
  StoreAddress1 nvarchar(100),
  StoreAddress2 nvarchar(100),
  StoreCity nvarchar(100),
  StoreState nvarchar(100),
  StoreZip nvarchar(100),
  BillAddress1 nvarchar(100),
  BillAddress2 nvarchar(100),
  BillCity nvarchar(100),
  BillState nvarchar(100),
  BillZip nvarchar(100),
  ShipAddress1 nvarchar(100),
  ShipAddress2 nvarchar(100),
  ShipCity nvarchar(100),
  ShipState nvarchar(100),
  ShipZip nvarchar(100),
  MaxCashBack decimal(9,2),
  AmtDaysNoMove int,
  ToleranceType int,
  ToleranceAmount decimal(9,2),
  ToleranceQtyType int,
  ToleranceQtyAmount decimal(9,2),
  ReceiveOption int,
  CanWriteGeneralLedger bit,
  OrderSequence int,
  HandHeldDisplay bit,
  LastSILFileNumber int,
  DefaultSILId int,
  DefaultSILDest nvarchar(100),
  AutoAcceptFCost bit,
  AutoAcceptAllow bit,
  AutoAcceptCompet bit,
  AutoAcceptCostBreak bit,
  AutoAcceptFPrice bit,
  AutoAcceptFSPrice bit,
  AllNewItems bit,
  ItemStatus int,
  Pack int,
  SupplierSku int,
  AutoLowerUPC nvarchar(100),
  AutoUpperUPC nvarchar(100),
  VersionID int,
  SoftwareVersion nvarchar(20),
  PhysicalHostName nvarchar(100),
  ServiceEndpoint nvarchar(100),
  IbmPosIpAddr nvarchar(100),
  IbmPosFtpUid nvarchar(100),
  IbmPosFtpPwd nvarchar(100),
  IbmPosFtpTlogPath nvarchar(100),
  IbmPosFtpTlogFilespec nvarchar(100),
  ConnectString nvarchar(1000));
CREATE TABLE AllowanceBatchDetail (StoreId smallint);
CREATE TABLE AllowanceBatchHeader (StoreId smallint);
CREATE TABLE Audit (StoreId smallint);
CREATE TABLE AuditInventoryCost (StoreId smallint);
CREATE TABLE AuditProductPrice (StoreId smallint);
CREATE TABLE Batch (StoreId smallint);
CREATE TABLE BatchItem (StoreId smallint);
CREATE TABLE C3OfferSubmission (StoreId smallint);
CREATE TABLE changes_competitiveprice (StoreId smallint);
CREATE TABLE changes_competitiveprice_process (StoreId smallint);
CREATE TABLE changes_pricebatch (StoreId smallint);
CREATE TABLE changes_pricebatch_process (StoreId smallint);
CREATE TABLE changes_supplierschedule (StoreId smallint);
CREATE TABLE changes_supplierschedule_process (StoreId smallint);
CREATE TABLE CompetitivePrice (Storeid smallint);
CREATE TABLE CostBatchDetail (StoreId smallint);
CREATE TABLE CostBatchHeader (StoreId smallint);
CREATE TABLE DeletedProductBatchHeader (StoreId smallint);
CREATE TABLE DeletedProductBatchStore (StoreId smallint);
CREATE TABLE EntryLevelAvgMovement (Storeid smallint);
CREATE TABLE hqexport_allowancebatch_keys (StoreId smallint);
CREATE TABLE hqexport_competitiveprice_keys (StoreId smallint);
CREATE TABLE hqexport_costbatch_keys (StoreId smallint);
CREATE TABLE hqexport_pricebatch_keys (StoreId smallint);
CREATE TABLE hqexport_product_keys (StoreId smallint);
CREATE TABLE hqexport_supplierschedule_keys (StoreId smallint);
CREATE TABLE location (StoreId smallint);
CREATE TABLE location_group (StoreId smallint);
CREATE TABLE location_item (StoreId smallint);
CREATE TABLE maint_staging_price_audit_detail (StoreId smallint);
CREATE TABLE maint_staging_productbatchheader (StoreId smallint);
CREATE TABLE maint_staging_productbatchstore (StoreId smallint);
CREATE TABLE maint_staging_productprice (StoreId smallint);
CREATE TABLE maint_staging_productstore (StoreId smallint);
CREATE TABLE maint_staging_receivedetail (ReceiveStoreId smallint);
CREATE TABLE maint_staging_receiveheader (ReceiveStoreId smallint);
CREATE TABLE maint_staging_register4680 (StoreID smallint);
CREATE TABLE maint_staging_returndetail (ReceiveStoreId smallint);
CREATE TABLE MsrpBatchDetail (StoreId smallint);
CREATE TABLE MsrpBatchHeader (StoreId smallint);
CREATE TABLE MultiStoreSupplier (StoreId smallint);
CREATE TABLE OrderGuideStatistics (StoreId smallint);
CREATE TABLE price_audit_detail (Storeid smallint);
CREATE TABLE ProductAudit (StoreId smallint);
CREATE TABLE ProductBatchDetailStore (StoreId smallint);
CREATE TABLE ProductBatchHeader (StoreId smallint);
CREATE TABLE ProductBatchStore (StoreId smallint);
CREATE TABLE ProductPrice (StoreId smallint);
CREATE TABLE ProductSalesStatistic (StoreId smallint);
CREATE TABLE ProductStore (StoreId smallint);
CREATE TABLE realtime_sales_summary (store_key smallint);
CREATE TABLE ReceiveDetail (ReceiveStoreId smallint);
CREATE TABLE ReceiveHeader (ReceiveStoreId smallint);
CREATE TABLE Register4680 (StoreID smallint);
CREATE TABLE ReturnDetail (ReceiveStoreId smallint);
CREATE TABLE SupplierSchedule (StoreId smallint);
CREATE TABLE SystemParameter (storeid smallint);
CREATE TABLE WorkAreaChangeItemStore (StoreId smallint);
