-- Configuration database tables read and written by SelraNix.ML.AST.EWSPFolders (ConfigDB, ConfigDBUtilities).
CREATE TABLE antispam2_pftraining (host VARCHAR(255), username VARCHAR(255), password VARCHAR(255), domain VARCHAR(255), enabled BIT, timeout INTEGER, select_pf INTEGER);
CREATE TABLE antispam2_localdomains (domain VARCHAR(255));
CREATE TABLE antispam2_whitelist (url VARCHAR(255), type INTEGER);
CREATE TABLE antispam2_blacklist (url VARCHAR(255), type INTEGER);
CREATE TABLE antispam2_spamfilter (ham_tok_file VARCHAR(255), spam_tok_file VARCHAR(255));
