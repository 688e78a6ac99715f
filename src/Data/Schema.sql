-- Storage for the forums module. Every row carries the application name of the provider that
-- wrote it, so several providers can share one database. Safe to apply more than once.

CREATE TABLE IF NOT EXISTS forum_categories (
	application varchar(256) NOT NULL,
	id uuid NOT NULL,
	name varchar(256) NOT NULL,
	description text,
	PRIMARY KEY (application, id),
	CONSTRAINT forum_categories_name_key UNIQUE (application, name)
);

CREATE TABLE IF NOT EXISTS forum_forums (
	application varchar(256) NOT NULL,
	id uuid NOT NULL,
	category_id uuid,
	name varchar(256) NOT NULL,
	description text,
	date_created timestamp NOT NULL,
	deny_anonymous boolean NOT NULL DEFAULT false,
	moderate_posts boolean NOT NULL DEFAULT false,
	status varchar(32) NOT NULL,
	PRIMARY KEY (application, id),
	FOREIGN KEY (application, category_id) REFERENCES forum_categories (application, id) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS forum_forums_category_idx ON forum_forums (application, category_id);

CREATE TABLE IF NOT EXISTS forum_posts (
	application varchar(256) NOT NULL,
	id uuid NOT NULL,
	forum_id uuid NOT NULL,
	parent_id uuid,
	thread_id uuid,
	title text,
	content text,
	date_created timestamp NOT NULL,
	author_ip varchar(64),
	owner varchar(256),
	status varchar(32) NOT NULL,
	PRIMARY KEY (application, id),
	FOREIGN KEY (application, forum_id) REFERENCES forum_forums (application, id) ON DELETE CASCADE,
	FOREIGN KEY (application, parent_id) REFERENCES forum_posts (application, id) ON DELETE CASCADE,
	FOREIGN KEY (application, thread_id) REFERENCES forum_posts (application, id) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS forum_posts_forum_idx ON forum_posts (application, forum_id, date_created);
CREATE INDEX IF NOT EXISTS forum_posts_thread_idx ON forum_posts (application, thread_id, date_created);
CREATE INDEX IF NOT EXISTS forum_posts_parent_idx ON forum_posts (application, parent_id);
CREATE INDEX IF NOT EXISTS forum_posts_owner_idx ON forum_posts (application, owner);

-- Global variables are shared by every application and are stored with an empty application.
CREATE TABLE IF NOT EXISTS forum_variables (
	application varchar(256) NOT NULL,
	is_global boolean NOT NULL,
	name varchar(256) NOT NULL,
	value text,
	PRIMARY KEY (is_global, application, name)
);
