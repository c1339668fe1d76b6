-- Stand-in server catalog: the system views and the DATABASE() function that the provider's
-- GetSchema("TABLES") query reads, and the CLOB and BLOB column types. They live in schema
-- xgsys, which server.sh puts on the login role's search path after public, so that they do not
-- list themselves. server.sh loads this file into every database and into template1.
CREATE SCHEMA IF NOT EXISTS xgsys;
GRANT USAGE ON SCHEMA xgsys TO PUBLIC;

CREATE OR REPLACE FUNCTION xgsys.database() RETURNS text
    LANGUAGE sql STABLE AS 'SELECT current_database()::text';

CREATE OR REPLACE VIEW xgsys.all_databases AS
    SELECT oid::int AS db_id, datname::text AS db_name FROM pg_database;

CREATE OR REPLACE VIEW xgsys.all_schemas AS
    SELECT d.oid::int AS db_id, n.oid::int AS schema_id, n.nspname::text AS schema_name
    FROM pg_namespace n, pg_database d WHERE d.datname = current_database();

CREATE OR REPLACE VIEW xgsys.all_tables AS
    SELECT d.oid::int AS db_id, c.relnamespace::int AS schema_id, c.relname::text AS table_name,
           d.datname::text AS database
    FROM pg_class c, pg_database d
    WHERE d.datname = current_database() AND c.relkind IN ('r', 'p');

CREATE OR REPLACE VIEW xgsys.all_views AS
    SELECT d.oid::int AS db_id, c.relnamespace::int AS schema_id, c.relname::text AS view_name,
           d.datname::text AS database
    FROM pg_class c, pg_database d
    WHERE d.datname = current_database() AND c.relkind = 'v';

DO $$ BEGIN
    CREATE DOMAIN xgsys.clob AS text;
    CREATE DOMAIN xgsys.blob AS bytea;
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

GRANT SELECT ON ALL TABLES IN SCHEMA xgsys TO PUBLIC;
