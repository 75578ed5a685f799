-- CydeRexDw: the data warehouse (StoreType HeadQuarters and ChainStore)
CREATE TABLE store_dim (
  store_key smallint NOT NULL PRIMARY KEY,
  store_id smallint,
  short_name nvarchar(50),
  long_name nvarchar(100),
  opening_date_key int,
  tlog_sales_date_offset int,
  pharmacy_store_number int,
  weather_airport_code nvarchar(10),
  store_group nvarchar(50));
CREATE TABLE audit_dupe_primary (storeid smallint);
CREATE TABLE audit_not_on_file (store_key smallint);
CREATE TABLE audit_sales_adjustment (store_key smallint);
CREATE TABLE Batch (StoreId smallint);
CREATE TABLE batch_detail (StoreId smallint);
CREATE TABLE batches (storeid smallint);
CREATE TABLE BatchItem (StoreId smallint);
CREATE TABLE daily_backroom_inventory_fact (store_key smallint);
CREATE TABLE daily_bucket_sales (store_key smallint);
CREATE TABLE daily_department_sales (store_key smallint);
CREATE TABLE daily_group_counts (store_key smallint);
CREATE TABLE daily_group_sales (store_key smallint);
CREATE TABLE daily_sales_fact_staging (store_id smallint);
CREATE TABLE daily_sales_fact_staging2 (store_key smallint);
CREATE TABLE daily_subdepartment_sales (store_key smallint);
CREATE TABLE daily_total_store_counts (store_key smallint);
CREATE TABLE dept_customer_count (store_key smallint);
CREATE TABLE dept_item_count (store_key smallint);
CREATE TABLE dupe_primary (storeid smallint);
CREATE TABLE event_calendar_dim (store_key smallint);
CREATE TABLE group_customer_count (store_key smallint);
CREATE TABLE group_item_count (store_key smallint);
CREATE TABLE hourly_department_sales_fact (store_key smallint);
CREATE TABLE item_not_in_db_history (store_key smallint);
CREATE TABLE item_selling_dept_history (store_key smallint);
CREATE TABLE LaborBudgetHourlyHeader (StoreId smallint);
CREATE TABLE LaborBudgetSalary (StoreId smallint);
CREATE TABLE LaborClockItem (StoreId smallint);
CREATE TABLE LaborScheduleItem (StoreId smallint);
CREATE TABLE location (store_key smallint);
CREATE TABLE location_group (store_key smallint);
CREATE TABLE location_item (store_key smallint);
CREATE TABLE lowbatch1 (storeid smallint);
CREATE TABLE lowbatch2 (storeid smallint);
CREATE TABLE maint_staging_location (store_key smallint);
CREATE TABLE maint_staging_location_group (store_key smallint);
CREATE TABLE maint_staging_location_item (store_key smallint);
CREATE TABLE maint_staging_message_log (StoreId smallint);
CREATE TABLE maint_staging_realtime_sales_summary (store_key smallint);
CREATE TABLE mss_dupes (storeid smallint);
CREATE TABLE pos_subdepartment_totals (store_key smallint);
CREATE TABLE price_audit_detail_fact (store_key smallint);
CREATE TABLE price_audit_detail_staging (StoreId smallint);
CREATE TABLE price_audit_detail_staging_temp (StoreId smallint);
CREATE TABLE product_store_dim (store_key smallint);
CREATE TABLE product_store_dim_checksum (store_key smallint);
CREATE TABLE product_store_dim_history (store_key smallint);
CREATE TABLE product_store_dim_temp (store_key smallint);
CREATE TABLE product_store_dim_temp_checksum (store_key smallint);
CREATE TABLE productprice_temp (StoreId smallint);
CREATE TABLE ProductSalesStatistic (StoreId smallint);
CREATE TABLE purchase_header_dimension (store_key smallint);
CREATE TABLE purchase_header_staging (store_key smallint);
CREATE TABLE purchase_header_temp (store_key smallint);
CREATE TABLE purchase_line_fact (store_key smallint);
CREATE TABLE purchase_line_staging (store_key smallint);
CREATE TABLE raw_AllowanceBatchDetail (StoreId smallint);
CREATE TABLE raw_AllowanceBatchHeader (StoreId smallint);
CREATE TABLE raw_MultiStoreSupplier (StoreId smallint);
CREATE TABLE raw_ProductBatchHeader (StoreId smallint);
CREATE TABLE raw_ProductBatchStore (StoreId smallint);
CREATE TABLE raw_ProductPriceCurrent (StoreId smallint);
CREATE TABLE raw_ProductPriceNormal (StoreId smallint);
CREATE TABLE raw_ProductStore (StoreId smallint);
CREATE TABLE raw_ReceiveDetail (EmployeeStoreId smallint, ReceiveStoreId smallint);
CREATE TABLE raw_ReceiveHeader (ReceiveStoreId smallint, OrderStoreId smallint);
CREATE TABLE raw_Register4680 (StoreID smallint);
CREATE TABLE raw_ReturnDetail (ReceiveStoreId smallint, EmployeeStoreId smallint);
CREATE TABLE raw_StoreConfig (StoreId smallint);
CREATE TABLE realtime_sales_summary (store_key smallint);
CREATE TABLE realtime_sales_summary_staging (store_key smallint);
CREATE TABLE rx_count_import (store_key smallint);
CREATE TABLE rx_rollup_temp_dept (store_key smallint);
CREATE TABLE rx_rollup_temp_group (store_key smallint);
CREATE TABLE rx_rollup_temp_store (store_key smallint);
CREATE TABLE rx_rollup_temp_subdept (store_key smallint);
CREATE TABLE s3_message_log (store_id smallint);
CREATE TABLE script_count_staging (store_key smallint);
CREATE TABLE script_count_staging_hist (store_key smallint);
CREATE TABLE store_customer_count (store_key smallint);
CREATE TABLE store_item_count (store_key smallint);
CREATE TABLE temp_price (storeid smallint);
CREATE TABLE temp_tlog_temp_costs (store_key smallint);
CREATE TABLE tlog_history (store_key smallint);
CREATE TABLE tlog_temp_costs (store_key smallint);
CREATE TABLE weather_history (store_key smallint);
CREATE TABLE weekly_group_sales (store_key smallint);
CREATE TABLE weekly_sales_summary (store_key smallint);
