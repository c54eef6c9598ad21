-- Schema of the stand-in Innovator server: one table per item type, each with id and keyed_name.
CREATE TABLE PROPERTY (source_type TEXT, name TEXT, data_source TEXT);
CREATE TABLE "USER" (id TEXT PRIMARY KEY, keyed_name TEXT, login_name TEXT, password TEXT);
CREATE TABLE "IDENTITY" (id TEXT PRIMARY KEY, keyed_name TEXT, name TEXT);
CREATE TABLE PART (id TEXT PRIMARY KEY, keyed_name TEXT, item_number TEXT, name TEXT, major_rev TEXT,
  generation INTEGER, is_current TEXT, config_id TEXT, state TEXT, owned_by_id TEXT,
  url_thumbnail TEXT, url_3d TEXT, markup TEXT, url_workspace TEXT);
CREATE TABLE PART_BOM (id TEXT PRIMARY KEY, keyed_name TEXT, source_id TEXT, related_id TEXT, quantity INTEGER);
CREATE TABLE SPDOC (id TEXT PRIMARY KEY, keyed_name TEXT, item_number TEXT, name TEXT);
CREATE TABLE PART_SPDOC (id TEXT PRIMARY KEY, keyed_name TEXT, source_id TEXT, related_id TEXT);
CREATE TABLE SIMPLE_ECO (id TEXT PRIMARY KEY, keyed_name TEXT, item_number TEXT, description TEXT,
  change_reason TEXT, state TEXT, owned_by_id TEXT, managed_by_id TEXT);
CREATE TABLE SIMPLE_ECO_AFFECTED_ITEM (id TEXT PRIMARY KEY, keyed_name TEXT, source_id TEXT, related_id TEXT);
CREATE TABLE AFFECTED_ITEM (id TEXT PRIMARY KEY, keyed_name TEXT, action TEXT, interchangeable TEXT, affected_id TEXT);
INSERT INTO PROPERTY VALUES
  ('Part', 'owned_by_id', 'Identity'),
  ('Part BOM', 'source_id', 'Part'), ('Part BOM', 'related_id', 'Part'),
  ('Part SPDoc', 'source_id', 'Part'), ('Part SPDoc', 'related_id', 'SPDoc'),
  ('Simple ECO', 'owned_by_id', 'Identity'), ('Simple ECO', 'managed_by_id', 'Identity'),
  ('Simple ECO Affected Item', 'source_id', 'Simple ECO'), ('Simple ECO Affected Item', 'related_id', 'Affected Item'),
  ('Affected Item', 'affected_id', 'Part');
